namespace Quavoria.UP.Base.Models
{
    /// <summary>
    /// Grup ve Api Command eşlemesi
    /// </summary>
    public class PermissionGroupXApiCommand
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
        /// Sektör Bilgisi Türü
        /// </summary>
        public string ThematicModel { get; set; }

        /// <summary>
        /// Apı Command
        /// </summary>
        public WebApiCommand Command { get; set; }

        /// <summary>
        /// Api Command için izinler
        /// </summary>
        public PermissionLevel Permission { get; set; }

        /// <summary>
        /// Parameterless constructor; Group, ThematicModel and Command stay null until set.
        /// </summary>
        public PermissionGroupXApiCommand()
        {
        }

        /// <summary>
        /// Parametreli constructor
        /// </summary>
        /// <param name="group">Grup Bilgisi</param>
        /// <param name="thematicModel">Sektör Bilgisi Türü</param>
        /// <param name="command">Apı Command</param>
        /// <param name="permission">Api Command için izinler</param>
        public PermissionGroupXApiCommand(PermissionGroup group, string thematicModel, WebApiCommand command, PermissionLevel permission)
        {
            // Id is not set here and stays 0 until assigned elsewhere.
            Group = group;
            // This record has no Line; the permission is tied to the sector model rather than to a
            // production line.
            ThematicModel = thematicModel;
            Command = command;
            // One record holds one permission level for one group, sector model and command.
            Permission = permission;
        }
    }
}
