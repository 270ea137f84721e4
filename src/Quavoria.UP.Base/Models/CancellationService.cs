/*
 * Keeps one CancellationTokenSource that every caller shares, created lazily by RequestCTS,
 * RegisterCancel or RegisterDelegate on first use. Before that first use, IsCancelled reports
 * false and Cancel does nothing. RegisterCancel links an outside token to the shared source, and
 * RegisterDelegate hangs callbacks on it. ResetCTS disposes the current source and replaces it,
 * but only if one exists. Tokens and registrations taken before a reset stay tied to the disposed
 * source, and later ones go to the new source.
 */
using Quavoria.UP.Base.Interfaces;
using System;
using System.Threading;

namespace Quavoria.UP.Base.Models
{
    public class CancellationService : ICancellationService
    {
        /// <summary>
        /// Stays null until one of the three creating methods runs, so every other member checks
        /// for null first.
        /// </summary>
        CancellationTokenSource CancellationTS;

        /// <summary>
        /// Reads the current source only, so after ResetCTS it reports the fresh, uncancelled
        /// source even if the old one was cancelled.
        /// </summary>
        public bool IsCancelled
        {
            get
            {
                if (CancellationTS != null)
                {
                    var token = CancellationTS.Token;
                    if (CancellationTS.Token.IsCancellationRequested) return true;
                }
                return false;
            }
        }

        public CancellationService()
        {
        }

        /// <summary>
        /// Hands out the same source on each call, so cancelling it affects every holder of its
        /// token.
        /// </summary>
        public CancellationTokenSource RequestCTS()
        {
            if (this.CancellationTS == null)
            {
                this.CancellationTS = new CancellationTokenSource();
            }

            return this.CancellationTS;
        }

        /// <summary>
        /// Does nothing before a source exists, so it cannot be used to create the first one.
        /// </summary>
        public void ResetCTS()
        {
            if (this.CancellationTS != null)
            {
                this.CancellationTS.Dispose();
                this.CancellationTS = new CancellationTokenSource();
            }
        }

        public void Cancel()
        {
            if (this.CancellationTS != null)
            {
                this.CancellationTS.Cancel();
            }
        }

        /// <summary>
        /// The callback reads the field when it fires, not when it is registered, so after a
        /// ResetCTS it cancels the replacement source.
        /// </summary>
        public void RegisterCancel(CancellationToken cancellationToken)
        {
            if (this.CancellationTS == null)
            {
                this.CancellationTS = new CancellationTokenSource();
            }

            cancellationToken.Register(() => {
                CancellationTS.Cancel();
            });
        }

        /// <summary>
        /// If the source is already cancelled, Register runs the action at once on the calling
        /// thread.
        /// </summary>
        public void RegisterDelegate(Action action)
        {
            if (this.CancellationTS == null)
            {
                this.CancellationTS = new CancellationTokenSource();
            }

            this.CancellationTS.Token.Register(action);
        }
    }
}
