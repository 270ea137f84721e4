/*
 * Holds a permission configuration and decides whether a web API request is accepted. The
 * configuration covers users, AD groups and default permission groups, plus the assignments that
 * link groups to users, AD groups and API command rules per line and thematic model. Data arrives
 * either through Create, which deserializes and then runs Initialize to seed defaults, or table by
 * table through FillLists, which must receive users and AD groups before the cross tables that
 * look them up by Id. The Add/Remove and Match/UnMatch methods edit the assignment lists.
 * VerifyWebApiRequest resolves one permission group and then looks up the matching command rule.
 */
using System.Collections.Generic;
using Quavoria.Project;
using System;
using System.Linq;
using System.Data;

namespace Quavoria.UP.Base.Models
{
  public class PermissionModel : ISerializableObject
  {
    public int Version { get; set; }
    /// <summary>
    /// Groups that Initialize builds default command rules for when no rules are loaded.
    /// </summary>
    public List<PermissionGroup> PermissionDefaultGroups { get; set; }
    public List<PermissionUser> PermissionUsers { get; set; }
    public List<PermissionADGroup> PermissionADGroups { get; set; }
    /// <summary>
    /// Rules keyed by group, thematic model and command. In VerifyWebApiRequest a thematic model of
    /// "*" is the fallback model, and CommandUnknown acts as the catch-all command within a model.
    /// </summary>
    public List<PermissionGroupXApiCommand> PermissionsXApiCommands { get; set; }
    /// <summary>
    /// A Line of "*" means all lines, and a user named "*" is the fallback for users that have no
    /// entries of their own.
    /// </summary>
    public List<PermissionGroupXUser> PermissionsXUsers { get; set; }
    public List<PermissionGroupXADGroup> PermissionsXADGroups { get; set; }
    public string AdminPassword { get; set; }

    /// <summary>
    /// Remembered by Create and Serialize(sc) and reused by the parameterless Serialize.
    /// </summary>
    protected ObjectSerializerContext m_objectSerializerContext;
    /// <summary>
    /// Cleared only by Create, so a model that never passed through Create does not write itself
    /// through the parameterless Serialize.
    /// </summary>
    protected bool m_isUnderConstruction = true;

    /// <summary>
    /// All lists start empty so FillLists, Initialize and the queries can use them directly;
    /// AdminPassword stays null until loaded.
    /// </summary>
    public PermissionModel()
    {
      InstanceName = "PermissionModel";
      PermissionUsers = new List<PermissionUser>();
      PermissionADGroups = new List<PermissionADGroup>();
      PermissionDefaultGroups = new List<PermissionGroup>();
      PermissionsXApiCommands = new List<PermissionGroupXApiCommand>();
      PermissionsXUsers = new List<PermissionGroupXUser>();
      PermissionsXADGroups = new List<PermissionGroupXADGroup>();
    }

    /// <summary>
    /// The table name selects which list is filled, and an unknown name does nothing. The cross
    /// tables resolve ids with First(), which throws InvalidOperationException when PermissionUsers
    /// or PermissionADGroups has not been filled with the referenced Id yet. DBNull columns leave
    /// defaults, and rows matching an existing entry's key are skipped, so repeating a table adds
    /// nothing.
    /// </summary>
    public void FillLists(DataTable dataTable, string table)
    {
      switch (table)
      {
        case "PermissionPW":
          {
            // Every non-null PW row overwrites the value, so the last one wins.
            foreach (DataRow row in dataTable.Rows)
            {
              if (row["PW"] != DBNull.Value)
              {
                AdminPassword = row["PW"].ToString();
              }
            }
            break;
          }
      	case "PermissionUsers":
          {
            foreach (DataRow row in dataTable.Rows)
            {
              PermissionUser user = new();
              if (row["Id"] != DBNull.Value)
              {
                user.Id = Convert.ToInt32(row["Id"]);
              }
              if (row["Name"] != DBNull.Value)
              {
                user.Name = row["Name"].ToString();
              }

              // Duplicates are judged by Name, not Id. A second row with the same name but another
              // Id is dropped, and cross rows using that Id will then find no user.
              if (!PermissionUsers.Any(i => i.Name == user.Name))
                PermissionUsers.Add(user);
            }
            break;
          }
        case "PermissionADGroups":
          {
            foreach (DataRow row in dataTable.Rows)
            {
              PermissionADGroup group = new();
              if (row["Id"] != DBNull.Value)
              {
                group.Id = Convert.ToInt32(row["Id"]);
              }
              if (row["Name"] != DBNull.Value)
              {
                group.Name = row["Name"].ToString();
              }

              if (!PermissionADGroups.Any(i => i.Name == group.Name))
                PermissionADGroups.Add(group);
            }
            break;
          }
        case "PermissionDefaultGroups":
          {
            foreach (DataRow row in dataTable.Rows)
            {
              if (row["Id"] != DBNull.Value)
              {
                // The TryParse result is ignored. Text that does not parse leaves temp at the
                // enum's default value, and numeric strings parse as well as member names.
                Enum.TryParse(row["Id"].ToString(), out PermissionGroup temp);
                if (!PermissionDefaultGroups.Contains(temp))
                  PermissionDefaultGroups.Add(temp);
              }
            }
            break;
          }
        case "PermissionGroupXUser":
          {
            foreach (DataRow row in dataTable.Rows)
            {
              PermissionGroupXUser groupXUser = new();
              if (row["Id"] != DBNull.Value)
              {
                groupXUser.Id = Convert.ToInt32(row["Id"]);
              }
              if (row["PermissionGroupId"] != DBNull.Value)
              {
                Enum.TryParse(row["PermissionGroupId"].ToString(), out PermissionGroup temp);
                groupXUser.Group = temp;
              }
              if (row["PermissionUserId"] != DBNull.Value)
              {
                // A missing user Id makes First() throw rather than leave User unset.
                groupXUser.User = PermissionUsers.Where(i => i.Id == Convert.ToInt32(row["PermissionUserId"])).First();
              }
              if (row["Line"] != DBNull.Value)
              {
                groupXUser.Line = row["Line"].ToString();
              }

              // The Id column is not part of the duplicate check; only group, user and line are.
              if (!PermissionsXUsers.Any(i => (i.Group == groupXUser.Group) && (i.User == groupXUser.User) && (i.Line == groupXUser.Line)))
                PermissionsXUsers.Add(groupXUser);
            }
            break;
          }
        case "PermissionGroupXADGroup":
          {
            foreach (DataRow row in dataTable.Rows)
            {
              PermissionGroupXADGroup groupXADGroup = new();
              if (row["Id"] != DBNull.Value)
              {
                groupXADGroup.Id = Convert.ToInt32(row["Id"]);
              }
              if (row["PermissionGroupId"] != DBNull.Value)
              {
                Enum.TryParse(row["PermissionGroupId"].ToString(), out PermissionGroup temp);
                groupXADGroup.Group = temp;
              }
              if (row["PermissionADGroupId"] != DBNull.Value)
              {
                // As for users, First() throws when the AD group Id has not been loaded.
                groupXADGroup.ADGroup = PermissionADGroups.Where(i => i.Id == Convert.ToInt32(row["PermissionADGroupId"])).First();
              }
              if (row["Line"] != DBNull.Value)
              {
                groupXADGroup.Line = row["Line"].ToString();
              }

              if (!PermissionsXADGroups.Any(i => (i.Group == groupXADGroup.Group) && (i.ADGroup == groupXADGroup.ADGroup) && (i.Line == groupXADGroup.Line)))
                PermissionsXADGroups.Add(groupXADGroup);
            }
            break;
          }
        case "PermissionGroupXApiCommand":
          {
            foreach (DataRow row in dataTable.Rows)
            {
              PermissionGroupXApiCommand groupXApiCommand = new();
              if (row["Id"] != DBNull.Value)
              {
                groupXApiCommand.Id = Convert.ToInt32(row["Id"]);
              }
              if (row["PermissionGroupId"] != DBNull.Value)
              {
                Enum.TryParse(row["PermissionGroupId"].ToString(), out PermissionGroup temp);
                groupXApiCommand.Group = temp;
              }
              if (row["WebApiCommand"] != DBNull.Value)
              {
                // An unparsable command name yields the enum's default value instead of skipping
                // the row.
                Enum.TryParse(row["WebApiCommand"].ToString(), out WebApiCommand temp);
                groupXApiCommand.Command = temp;
              }
              if (row["PermissionLevelId"] != DBNull.Value)
              {
                Enum.TryParse(row["PermissionLevelId"].ToString(), out PermissionLevel temp);
                groupXApiCommand.Permission = temp;
              }
              if (row["ThematicModel"] != DBNull.Value)
              {
                groupXApiCommand.ThematicModel = row["ThematicModel"].ToString();
              }

              // The permission level is not part of the key, so a later row with the opposite
              // level for the same group, model and command is dropped and the first one wins.
              if (!PermissionsXApiCommands.Any(i => (i.Group == groupXApiCommand.Group) && (i.ThematicModel == groupXApiCommand.ThematicModel) && (i.Command == groupXApiCommand.Command)))
                PermissionsXApiCommands.Add(groupXApiCommand);
            }
            break;
          }
      }
    }

    /// <summary>
    /// Only empty lists are seeded, so loaded data is left untouched. If default groups were loaded
    /// but no rules exist, rules are built only for those groups, and groups other than the three
    /// listed cases get none.
    /// </summary>
    public void Initialize()
    {
      if (PermissionDefaultGroups.Count == 0)
      {
        PermissionDefaultGroups.Add(PermissionGroup.Viewers);
        PermissionDefaultGroups.Add(PermissionGroup.Editors);
        PermissionDefaultGroups.Add(PermissionGroup.Admins);
      }

      if (PermissionsXApiCommands.Count == 0)
      {
        foreach (PermissionGroup group in PermissionDefaultGroups)
        {
          switch (group)
          {
            case PermissionGroup.Viewers:
              {
                // The "*"/CommandUnknown Allow row lets Viewers run any command without a row of
                // its own; the Deny rows below block the listed commands on every model.
                PermissionsXApiCommands.Add(new PermissionGroupXApiCommand(group, "*", WebApiCommand.CommandUnknown, PermissionLevel.Allow));
                PermissionsXApiCommands.Add(new PermissionGroupXApiCommand(group, "*", WebApiCommand.RestoreDatabase, PermissionLevel.Deny));
                PermissionsXApiCommands.Add(new PermissionGroupXApiCommand(group, "*", WebApiCommand.BackupDatabase, PermissionLevel.Deny));
                PermissionsXApiCommands.Add(new PermissionGroupXApiCommand(group, "*", WebApiCommand.ClaimEdit, PermissionLevel.Deny));
                PermissionsXApiCommands.Add(new PermissionGroupXApiCommand(group, "*", WebApiCommand.InsertData, PermissionLevel.Deny));
                PermissionsXApiCommands.Add(new PermissionGroupXApiCommand(group, "*", WebApiCommand.UpdateData, PermissionLevel.Deny));
                PermissionsXApiCommands.Add(new PermissionGroupXApiCommand(group, "*", WebApiCommand.DeleteData, PermissionLevel.Deny));
                PermissionsXApiCommands.Add(new PermissionGroupXApiCommand(group, "*", WebApiCommand.CheckDmlOperation, PermissionLevel.Deny));
                PermissionsXApiCommands.Add(new PermissionGroupXApiCommand(group, "*", WebApiCommand.ChangeNotification, PermissionLevel.Deny));
                // A request for thematic model "PalAdmin" finds this row. With no command-specific
                // row for that model, it is allowed even for commands denied on "*".
                PermissionsXApiCommands.Add(new PermissionGroupXApiCommand(group, "PalAdmin", WebApiCommand.CommandUnknown, PermissionLevel.Allow));
                break;
              }
            case PermissionGroup.Editors:
              {
                PermissionsXApiCommands.Add(new PermissionGroupXApiCommand(group, "*", WebApiCommand.CommandUnknown, PermissionLevel.Allow));
                // Editors may do everything except on thematic model "PalAdmin". The "*" rows are
                // never consulted for that model because this row exists.
                PermissionsXApiCommands.Add(new PermissionGroupXApiCommand(group, "PalAdmin", WebApiCommand.CommandUnknown, PermissionLevel.Deny));
                break;
              }
            case PermissionGroup.Admins:
              {
                // With only these defaults, a request resolved to Admins is refused everywhere.
                // "PalAdmin" hits this Deny row, and any other model finds neither its own row nor
                // a "*" row.
                PermissionsXApiCommands.Add(new PermissionGroupXApiCommand(group, "PalAdmin", WebApiCommand.CommandUnknown, PermissionLevel.Deny));
                break;
              }
          }
        }
      }
    }

    /// <summary>
    /// Command rules and default groups are not counted, only user and AD group assignments.
    /// </summary>
    public bool Any()
    {
      return PermissionsXUsers.Any() || PermissionsXADGroups.Any();
    }

    public bool IsGlobalAdmin()
    {
      return true;
    }

    /// <summary>
    /// Only direct user entries are checked, on any line. AD group assignments and the "*" user are
    /// not considered.
    /// </summary>
    public bool IsAdmin(string userName)
    {
      // Wer vollen Adminzugriff hat

      if (PermissionsXUsers.Any(i => (i.Group == PermissionGroup.Admins) && (i.User.Name.Equals(userName, StringComparison.InvariantCultureIgnoreCase))))
      {
        return true;
      }

      return false;
    }

    /// <summary>
    /// Users are matched by Name, case-sensitively, and the method returns true only when an entry
    /// was added. For example, if user "a" holds Editors on "L1", adding Viewers with "*" fails,
    /// and adding Editors with "*" adds nothing either. Adding Viewers on "L2" succeeds, so one
    /// user can hold different groups on different lines.
    /// </summary>
    public bool AddUser2PermissionGroup(PermissionUser user, PermissionGroup group, string line = "*")
    {
      bool result = false;
      if (line == "*")
      {
        if (PermissionsXUsers.Any(i => (i.Group != group) && (i.User.Name == user.Name)))
        {
          //if selected permission is * and another line specific assignment exists
          result = false;
        }
        else if (!PermissionsXUsers.Any(i => (i.Group == group) && (i.User.Name == user.Name)))
        {
          PermissionsXUsers.Add(new PermissionGroupXUser(group, user, line));
          result = true;
        }
      }
      else if (PermissionsXUsers.Any(i => (i.Group != group) && (i.User.Name == user.Name) && (i.Line == line)))
      {
        //if selected permission is line specific and another assignment exists
        result = false;
      }
      else if (!PermissionsXUsers.Any(i => (i.Group == group) && (i.User.Name == user.Name) && (i.Line == line)))
      {
        PermissionsXUsers.Add(new PermissionGroupXUser(group, user, line));
        result = true;
      }
      return result;
    }

    public void RemoveUserFromPermissionGroup(PermissionUser user, PermissionGroup group, string line = "*")
    {
      if (line == "*")
      {
        if (PermissionsXUsers.Any(i => (i.Group == group) && (i.User.Name == user.Name)))
        {
          // Sorting by the bool puts entries with Line "*" first. The sort is stable, so the "*"
          // entry is removed if present, otherwise the first line-specific entry in list order.
          PermissionsXUsers.Remove(PermissionsXUsers.Where(i => (i.Group == group) && (i.User.Name == user.Name)).OrderBy(i => i.Line != "*").First());
        }
      }
      else if (PermissionsXUsers.Any(i => (i.Group == group) && (i.User.Name == user.Name) && (i.Line == line)))
      {
        PermissionsXUsers.Remove(PermissionsXUsers.Where(i => (i.Group == group) && (i.User.Name == user.Name) && (i.Line == line)).First());
      }
    }

    /// <summary>
    /// Same rules as AddUser2PermissionGroup, but AD groups are compared by reference rather than
    /// by Name.
    /// </summary>
    public bool MatchADGroup2PermissionGroup(PermissionGroup group, PermissionADGroup adGroup, string line = "*")
    {
      bool result = false;
      if (line == "*")
      {
        if (PermissionsXADGroups.Any(i => (i.Group != group) && (i.ADGroup == adGroup)))
        {
          //if selected permission is * and another line specific assignment exists
          result = false;
        }
        else if (!PermissionsXADGroups.Any(i => (i.Group == group) && (i.ADGroup == adGroup)))
        {
          PermissionsXADGroups.Add(new PermissionGroupXADGroup(group, adGroup, line));
          result = true;
        }
      }
      else if (PermissionsXADGroups.Any(i => (i.Group != group) && (i.ADGroup == adGroup) && (i.Line == line)))
      {
        //if selected permission is line specific and another assignment exists
        result = false;
      }
      else if (!PermissionsXADGroups.Any(i => (i.Group == group) && (i.ADGroup == adGroup) && (i.Line == line)))
      {
        PermissionsXADGroups.Add(new PermissionGroupXADGroup(group, adGroup, line));
        result = true;
      }
      return result;
    }

    public void UnMatchADGroupFromPermissionGroup(PermissionGroup group, PermissionADGroup adGroup, string line = "*")
    {
      if (line == "*")
      {
        if (PermissionsXADGroups.Any(i => (i.Group == group) && (i.ADGroup == adGroup)))
        {
          // Prefers the "*" entry exactly as RemoveUserFromPermissionGroup does.
          PermissionsXADGroups.Remove(PermissionsXADGroups.Where(i => (i.Group == group) && (i.ADGroup == adGroup)).OrderBy(i => i.Line != "*").First());
        }
      }
      else if (PermissionsXADGroups.Any(i => (i.Group == group) && (i.ADGroup == adGroup) && (i.Line == line)))
      {
        PermissionsXADGroups.Remove(PermissionsXADGroups.Where(i => (i.Group == group) && (i.ADGroup == adGroup) && (i.Line == line)).First());
      }
    }

    /// <summary>
    /// Builds a reduced model for one user. It copies the password, the default groups and all
    /// command rules, plus the AD assignments whose group name is in adGroups, matched
    /// case-sensitively. The user's own entries are matched case-insensitively; if there are none,
    /// the "*" user's entries are used. The result skips Create, so its parameterless Serialize
    /// does nothing.
    /// </summary>
    public PermissionModel GetPermissionModelByUser(string name, List<string> adGroups)
    {
      PermissionModel permissionModel = new()
      {
        AdminPassword = AdminPassword
      };
      foreach (PermissionGroup defaultGroup in PermissionDefaultGroups)
      {
        permissionModel.PermissionDefaultGroups.Add(defaultGroup);
      }
      foreach (PermissionGroupXApiCommand groupXApiCommand in PermissionsXApiCommands)
      {
        permissionModel.PermissionsXApiCommands.Add(groupXApiCommand);
      }
      foreach (PermissionGroupXADGroup groupXADGroup in PermissionsXADGroups.Where(i => adGroups.Contains(i.ADGroup.Name)))
      {
        permissionModel.PermissionsXADGroups.Add(groupXADGroup);
      }
      if (PermissionsXUsers.Any(i => i.User.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase)))
      {
        permissionModel.PermissionsXUsers.AddRange(PermissionsXUsers.Where(i => i.User.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase)));
      }
      else if (PermissionsXUsers.Any(i => i.User.Name.Equals("*")))
      {
        permissionModel.PermissionsXUsers.AddRange(PermissionsXUsers.Where(i => i.User.Name.Equals("*")));
      }
      return permissionModel;
    }

    /// <summary>
    /// Lines from user assignments come first, then those from AD assignments, each listed once and
    /// including "*" if used.
    /// </summary>
    public List<string> GetLinesByPermission()
    {
      List<string> availableLines = new();
      foreach (PermissionGroupXUser permissionGroupXUser in PermissionsXUsers)
      {
        if (!availableLines.Contains(permissionGroupXUser.Line))
          availableLines.Add(permissionGroupXUser.Line);
      }
      foreach (PermissionGroupXADGroup permissionGroupXADGroup in PermissionsXADGroups)
      {
        if (!availableLines.Contains(permissionGroupXADGroup.Line))
          availableLines.Add(permissionGroupXADGroup.Line);
      }
      return availableLines;
    }

    /// <summary>
    /// Collects at most one group from the user side and one from the AD side, picks a single group
    /// by fixed precedence, then decides from that group's command rules. The result is false when
    /// nothing matches.
    /// </summary>
    public bool VerifyWebApiRequest(string line, string thematicModel, WebApiCommand webApiCommand, string userName, List<string> adGroups)
    {
      bool isAccepted = false;
      List<PermissionGroup> applicablePermissionGroups = new();
      List<PermissionGroupXUser> applicablePermissionsXUsers = new();
      // The user's own entries take priority over the "*" user, and the two are never combined.
      if (PermissionsXUsers.Any(i => i.User.Name.Equals(userName, StringComparison.InvariantCultureIgnoreCase)))
      {
        foreach (PermissionGroupXUser item in PermissionsXUsers.Where(i => i.User.Name.Equals(userName, StringComparison.InvariantCultureIgnoreCase)))
          applicablePermissionsXUsers.Add(item);
      }
      else if (PermissionsXUsers.Any(i => i.User.Name.Equals("*")))
      {
        applicablePermissionsXUsers.AddRange(PermissionsXUsers.Where(i => i.User.Name.Equals("*")));
      }
      // An entry for the exact line beats a "*" entry. If several entries exist for the line, only
      // the first in list order counts.
      if (applicablePermissionsXUsers.Any(i => i.Line == line))
      {
        PermissionGroup userLinePermissionGroup = applicablePermissionsXUsers.Where(i => i.Line == line).First().Group;
        if (!applicablePermissionGroups.Contains(userLinePermissionGroup))
          applicablePermissionGroups.Add(userLinePermissionGroup);
      }
      else if (applicablePermissionsXUsers.Any(i => i.Line == "*"))
      {
        PermissionGroup userGlobalPermissionGroup = applicablePermissionsXUsers.Where(i => i.Line == "*").First().Group;
        if (!applicablePermissionGroups.Contains(userGlobalPermissionGroup))
          applicablePermissionGroups.Add(userGlobalPermissionGroup);
      }

      // All AD groups the caller belongs to are pooled, but again only the first matching entry
      // contributes. A user in two AD groups assigned different groups on the same line gets only
      // the first one's group.
      var applicablePermissionsXADGroups = PermissionsXADGroups.Where(i => adGroups.Contains(i.ADGroup.Name)).ToList();
      if (applicablePermissionsXADGroups.Any(i => i.Line == line))
      {
        PermissionGroup adLinePermissionGroup = applicablePermissionsXADGroups.Where(i => i.Line == line).First().Group;
        if (!applicablePermissionGroups.Contains(adLinePermissionGroup))
          applicablePermissionGroups.Add(adLinePermissionGroup);
      }
      else if (applicablePermissionsXADGroups.Any(i => i.Line == "*"))
      {
        PermissionGroup adGlobalPermissionGroup = applicablePermissionsXADGroups.Where(i => i.Line == "*").First().Group;
        if (!applicablePermissionGroups.Contains(adGlobalPermissionGroup))
          applicablePermissionGroups.Add(adGlobalPermissionGroup);
      }

      //determine most powerful permission group 
      PermissionGroup relevantPermissionGroup;

      // The precedence order is Editors, then Admins, then Viewers, and Viewers is also used when
      // nothing applies. For example, a user with Admins on "*" and an AD group with Editors on
      // "L1" is checked as Editors for "L1".
      if (applicablePermissionGroups.Contains(PermissionGroup.Editors))
        relevantPermissionGroup = PermissionGroup.Editors;
      else if (applicablePermissionGroups.Contains(PermissionGroup.Admins))
        relevantPermissionGroup = PermissionGroup.Admins;
      else
        relevantPermissionGroup = PermissionGroup.Viewers;

      // Rules of every other group are ignored from here on.
      List<PermissionGroupXApiCommand> applicablePermissionsXApiCommands = PermissionsXApiCommands.Where(i => i.Group == relevantPermissionGroup).ToList();


      // If any rule names this thematic model, the "*" rules are never consulted, even when no
      // command matches. For example, with the defaults, Viewers running InsertData on "PalAdmin"
      // are allowed via CommandUnknown, while on any other model the "*" Deny row refuses it.
      if (applicablePermissionsXApiCommands.Any(i => i.ThematicModel == thematicModel))
      {
        if (applicablePermissionsXApiCommands.Any(i => (i.ThematicModel == thematicModel) && (i.Command == webApiCommand)))
        {
          // The first matching row decides when duplicates exist.
          isAccepted = (applicablePermissionsXApiCommands.Where(i => (i.ThematicModel == thematicModel) && (i.Command == webApiCommand)).First().Permission == PermissionLevel.Allow);
        }
        else if (applicablePermissionsXApiCommands.Any(i => (i.ThematicModel == thematicModel) && (i.Command == WebApiCommand.CommandUnknown)))
        {
          isAccepted = (applicablePermissionsXApiCommands.Where(i => (i.ThematicModel == thematicModel) && (i.Command == WebApiCommand.CommandUnknown)).First().Permission == PermissionLevel.Allow);
        }
      }
      else if (applicablePermissionsXApiCommands.Any(i => i.ThematicModel == "*"))
      {
        if (applicablePermissionsXApiCommands.Any(i => (i.ThematicModel == "*") && (i.Command == webApiCommand)))
        {
          isAccepted = (applicablePermissionsXApiCommands.Where(i => (i.ThematicModel == "*") && (i.Command == webApiCommand)).First().Permission == PermissionLevel.Allow);
        }
        else if (applicablePermissionsXApiCommands.Any(i => (i.ThematicModel == "*") && (i.Command == WebApiCommand.CommandUnknown)))
        {
          isAccepted = (applicablePermissionsXApiCommands.Where(i => (i.ThematicModel == "*") && (i.Command == WebApiCommand.CommandUnknown)).First().Permission == PermissionLevel.Allow);
        }
      }
      return isAccepted;
    }

    #region Serializable
    public string InstanceName { get; set; }

    /// <summary>
    /// The context and flag are set only after Initialize, so from then on the parameterless
    /// Serialize writes to sc.
    /// </summary>
    public static PermissionModel Create(string instanceName, ObjectSerializerContext sc)
    {
      PermissionModel permissionModel = ObjectSerializer<PermissionModel>.Deserialize(instanceName, sc);
      permissionModel.Initialize();
      permissionModel.m_objectSerializerContext = sc;
      permissionModel.m_isUnderConstruction = false;
      return permissionModel;
    }

    /// <summary>
    /// Does nothing until Create has run.
    /// </summary>
    public void Serialize()
    {
      if (m_isUnderConstruction)
        return;
      ObjectSerializer<PermissionModel>.Serialize(this, m_objectSerializerContext);
    }

    /// <summary>
    /// Replaces the stored context and writes regardless of the flag, returning the serializer's
    /// result.
    /// </summary>
    public bool Serialize(ObjectSerializerContext sc)
    {
      m_objectSerializerContext = sc;
      return ObjectSerializer<PermissionModel>.Serialize(this, m_objectSerializerContext);
    }

    /// <summary>
    /// The XML is returned through the ref parameter.
    /// </summary>
    public void SerializeToXml(ref string str)
    {
      ObjectSerializer<PermissionModel>.SerializeToXml(this, ref str);
    }
    #endregion
  }
}
