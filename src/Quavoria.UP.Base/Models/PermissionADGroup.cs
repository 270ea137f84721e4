namespace Quavoria.UP.Base.Models
{
    /// <summary>
    /// AD'den gelen gruplar
    /// </summary>
    public class PermissionADGroup
    {
        /// <summary>
        /// AD Group Id
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// AD Group Adı
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Parameterless constructor, so the object can be built empty and filled through the
        /// setters.
        /// </summary>
        public PermissionADGroup()
        {
        }

        /// <summary>
        /// Parametreli constructor
        /// </summary>
        /// <param name="name">AD Group Adı</param>
        public PermissionADGroup(string name)
        {
            // Id keeps its default of 0 until it is set elsewhere.
            this.Name = name;
        }
    }
}
