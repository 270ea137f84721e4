/*
 * Names a database object together with its owner and kind. The Type setter keeps a one-letter
 * TypeAlias in step with Type. GetTypeAlias gives the same mapping without an instance.
 */
using Quavoria.UP.Base.Database.Models;
using System;

namespace Quavoria.UP.Base.Database.Models {
    public class SqlObject {
        public string Name { get; set; }
        public string Owner { get; set; }
        public string TypeAlias { get; set; }
        private SqlObjectType type;

        public SqlObjectType Type {
            get { return type; }
            // Setting Type rewrites TypeAlias, but TypeAlias has its own public setter, so the two
            // can drift apart. A value that matches no member keeps the previous alias.
            set {
                type = value;
                if (value.Equals(SqlObjectType.Tables)) {
                    TypeAlias = "U";
                }
                if (value.Equals(SqlObjectType.Procedures)) {
                    TypeAlias = "P";
                }
                if (value.Equals(SqlObjectType.Views)) {
                    TypeAlias = "V";
                }
            }
        }

        /// <summary>
        /// Leaves Type at 0, which matches no member, and TypeAlias null.
        /// </summary>
        public SqlObject() {
                
        }

        public SqlObject(string name,string owner,SqlObjectType objectType) {
            Name = name;
            Owner = owner;
            Type = objectType;
        }

        /// <summary>
        /// Returns an empty string for a value that matches no member.
        /// </summary>
        public static string GetTypeAlias(SqlObjectType objectType) {
            var typeAlias = "";
            if (objectType.Equals(SqlObjectType.Tables)) {
                typeAlias = "U";
            }
            if (objectType.Equals(SqlObjectType.Procedures)) {
                typeAlias = "P";
            }
            if (objectType.Equals(SqlObjectType.Views)) {
                typeAlias = "V";
            }
            return typeAlias;
        }
    }
}
