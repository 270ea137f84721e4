namespace Quavoria.UP.Base.Models
{
    /// <summary>
    /// Gruplara atanmış AD Group'lar
    /// </summary>
    public class PermissionGroupXADGroup
    {
        /// <summary>
        /// Kayıt Id
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Grup Bilgisi
        /// </summary>
        public PermissionGroup Group { get; set; }

        /// <summary>
        /// AD Group Bilgisi
        /// </summary>
        public PermissionADGroup ADGroup { get; set; }

        /// <summary>
        /// Hangi hat
        /// </summary>
        public string Line { get; set; }

        /// <summary>
        /// Parameterless constructor; Group, ADGroup and Line stay null until set.
        /// </summary>
        public PermissionGroupXADGroup()
        {
        }

        /// <summary>
        /// Parametreli constructor
        /// </summary>
        /// <param name="group">Grup Bilgisi</param>
        /// <param name="aDGroup">AD Group Bilgisi</param>
        /// <param name="line">Hat Bilgisi</param>
        public PermissionGroupXADGroup(PermissionGroup group, PermissionADGroup aDGroup, string line)
        {
            // Id is not set here and stays 0 until assigned elsewhere.
            Group = group;
            ADGroup = aDGroup;
            // The same group and AD group pair can appear once per line, since Line is part of the
            // assignment.
            Line = line;
        }
    }
}
