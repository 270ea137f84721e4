/*
 * Describes named average archives, each with a count of averages to load, an active flag and a
 * number of days to include. They are kept in an ObservableCollection so bound views are told
 * about additions and removals.
 */
using  Quavoria.UP.Base.FileDownload;
using System.Collections.ObjectModel;

namespace Quavoria.UP.Base.FileDownload
{ 

    public class AverageArchive
    {
        public string Name { get; set; }
        public int NrAveragesToLoad { get; set; }
        public bool Active { get; set; }
        public int DaysToInclude { get; set; }

        public AverageArchive() { }
      
        public AverageArchive(string name, int nrAveragesToLoad, bool active, int daysToInclude )
        {
            this.Name = name;
            this.NrAveragesToLoad = nrAveragesToLoad;
            this.Active = active;
            this.DaysToInclude = daysToInclude;
        }
    }

    public class AverageArchiveCollection 
    {
        public ObservableCollection<AverageArchive> Archives { get; set; }

        /// <summary>
        /// Starts with an empty, non-null list.
        /// </summary>
        public AverageArchiveCollection()
        {
            this.Archives = new ObservableCollection<AverageArchive>();
        }

        /// <summary>
        /// The passed collection is stored by reference, so later changes to it show up here.
        /// </summary>
        public AverageArchiveCollection( ObservableCollection<AverageArchive> archives)
        {
            this.Archives = archives;
        }
    }
}
