namespace Quavoria.UP.Base.Models
{
    /// <summary>
    /// Gruplara atanmış kullanıcılar
    /// </summary>
    public class PermissionGroupXUser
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
        /// Kullanıcı  Bilgisi
        /// </summary>
        public PermissionUser User { get; set; }

        /// <summary>
        /// Hangi hat için verilmiş
        /// </summary>
        public string Line { get; set; }

        /// <summary>
        /// Parameterless constructor; Group, User and Line stay null until set.
        /// </summary>
        public PermissionGroupXUser()
        {
        }

        /// <summary>
        /// Parametreli constructor
        /// </summary>
        /// <param name="group">Grup Bilgisi</param>
        /// <param name="user">Kullanıcı Bilgisi</param>
        /// <param name="line">Hat Bilgisi</param>
        public PermissionGroupXUser(PermissionGroup group, PermissionUser user, string line)
        {
            // Id is not set here and stays 0 until assigned elsewhere.
            Group = group;
            User = user;
            // The same group and user pair can appear once per line, since Line is part of the
            // assignment.
            Line = line;
        }
    }
}
