/*
 * A list entry with an integer Id and a Name, plus state flags and optional filter, resource-key,
 * parent and extra-info fields. Each constructor sets Id and Name plus one extra field: a parent
 * string, an integer FilterId, or a ResourceKey. When the third argument is a null literal, it
 * binds to the parentObject overload.
 */
namespace Quavoria.UP.Base.Models
{
    public class IdNameTableItem
    {
        public int Id { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// IsEnabled starts true, while IsAvailable and IsUpdated start false.
        /// </summary>
        public bool IsEnabled { get; set; } = true;

        public bool IsAvailable { get; set; }

        public bool IsUpdated { get; set; }

        public string ResourceKey { get; set; }

        public int FilterId { get; set; }//Usefull when doing nested multiselection

        public string FilterName { get; set; }

        public string ParentObject { get; set; }

        //Used to pass additional information related to this list item
        public object AddInfo { get; set; }

        public IdNameTableItem()
        {

        }

        public IdNameTableItem(int id, string name, string parentObject = null)
        {
            Id = id;
            Name = name;
            ParentObject = parentObject;
        }

        public IdNameTableItem(int id, string name, int filterId, string parentObject = null)
        {
            Id = id;
            Name = name;
            FilterId = filterId;
            ParentObject = parentObject;
        }

        public IdNameTableItem(int id, string name, string resourceKey, string parentObject = null)
        {
            Id = id;
            Name = name;
            ResourceKey = resourceKey;
            ParentObject = parentObject;
        }
    }
}
