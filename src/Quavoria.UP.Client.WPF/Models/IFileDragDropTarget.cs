using System;

namespace Quavoria.UP.Client.WPF.Models
{
    //
    // Summary:
    //     This Interface is required to indicate the ability to handle a preview drag
    //     and drop event.
    public interface IFileDragDropTarget
    {
        //
        // Summary:
        //     Action called to handle explorer file drag drop.
        void OnFileDrop(string[] filepaths);
    }
}
