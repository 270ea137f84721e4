/*
 * Stores serialized object text in SQL Server. A stored procedure maps application, user, type
 * name and instance to an integer Id, and the text lives in the XmlStorage table under that Id.
 * Store gets or creates the Id and then upserts the row, while Load only looks the Id up and reads
 * the row. Each database call opens its own connection from ConnectionString and closes it in a
 * finally block. The helpers rethrow errors with a short prefix, and Store and Load catch them and
 * report false.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace Quavoria.Project
{
    public class PersistObjectXmlToSqlServerDb : IPersistObjectXmlToDb, IPersistObjectXml
    {
        public string InstanceName { get; set; }

        /// <summary>
        /// Load treats this Id value as "no such item" and skips the row query.
        /// </summary>
        private const int nullValue = -1;

        public string ConnectionString { get; }

        public PersistObjectXmlToSqlServerDb(string connectionString)
        {
            // The connection string is rewritten once here and kept for every later call.
            InstanceName = "SqlServer";
            ConnectionString = AdjustConnectionString(connectionString);
        }

        /// <summary>
        /// Rewrites the settings' own key names to SqlClient keywords, e.g.
        /// "Server=srv;Database=db;User=u" becomes "Data Source=srv;Initial Catalog=db;User Id=u;".
        /// Only the six known keys survive, and any other part is dropped. A string with no
        /// semicolon is returned unchanged, so a single pair is not translated.
        /// </summary>
        private string AdjustConnectionString(string connectionString)
        {
            string adjustedString = connectionString;
            if (connectionString.Contains(';'))
            {
                adjustedString = "";
                foreach (string str in connectionString.Split(';'))
                {
                    if (str.Contains('='))
                    {
                        // Splitting with a limit of two keeps any '=' inside the value, such as in
                        // a password.
                        string[] parts = str.Split(new[] { '=' }, 2);
                        if (parts[0] == "Database") adjustedString = adjustedString + "Initial Catalog=" + parts[1] + ";";
                        if (parts[0] == "Server") adjustedString = adjustedString + "Data Source=" + parts[1] + ";";
                        if (parts[0] == "User") adjustedString = adjustedString + "User Id=" + parts[1] + ";";
                        if (parts[0] == "Password") adjustedString = adjustedString + "Password=" + parts[1] + ";";
                        if (parts[0] == "WindowsAuthentication") adjustedString = adjustedString + "Integrated Security=" + parts[1] + ";";
                        if (parts[0] == "ConnectTimeout") adjustedString = adjustedString + "Connection Timeout=" + parts[1] + ";";
                    }
                }
            }
            return adjustedString;
        }

        public bool Store(string application, string user, string storageClass, string instance, string xdoc)
        {
            bool ok = false;
            try
            {
                // Getting or creating the index entry first means the row written by StoreXml
                // always has an Id.
                int index = GetOrCreateItemIndex(application, user, storageClass, instance);
                this.StoreXml(xdoc, index);
                ok = true;
            }
            catch (Exception ex)
            {
                xdoc = ex.ToString();
            }

            return ok;
        }

        public bool Load(string application, string user, string storageClass, string instance, ref string xdoc)
        {
            bool ok = false;
            try
            {
                // Uses the lookup-only procedure, so loading never adds index entries for missing
                // items.
                int index = GetItemIndex(application, user, storageClass, instance);
                if (index != nullValue)
                {
                    ok = this.LoadXml(ref xdoc, index);
                }
                else
                {
                    // Leaves xdoc untouched, so a caller that passed an empty string sees "not
                    // found" rather than an error.
                    ok = false;
                }

            }
            catch (Exception ex)
            {
                // Exception text placed in xdoc is how ObjectSerializer<T>.Deserialize tells a
                // failure apart from a plain miss.
                xdoc = ex.ToString();
            }
            return ok;
        }

        public int GetOrCreateItemIndex(string application, string user, string storageClass, string instance)
        {
            return SpItemIndex("spGetOrCreateItemIndex", application, user, storageClass, instance);
        }

        public int GetItemIndex(string application, string user, string storageClass, string instance)
        {
            return SpItemIndex("spGetItemIndex", application, user, storageClass, instance);
        }

        public int SpItemIndex(string spName, string application, string user, string storageClass, string instance)
        {
            SqlCommand sqlcmd = new SqlCommand();
            SqlConnection sqlCon = new SqlConnection(ConnectionString);

            sqlcmd.CommandType = CommandType.StoredProcedure;
            sqlcmd.Connection = sqlCon;
            sqlcmd.CommandText = spName;

            sqlcmd.Parameters.Add(new SqlParameter("@Application", application));
            sqlcmd.Parameters.Add(new SqlParameter("@User", user));
            sqlcmd.Parameters.Add(new SqlParameter("@StorageClass", storageClass));
            sqlcmd.Parameters.Add(new SqlParameter("@Instance", instance));

            var returnParameter = new SqlParameter("@Id", SqlDbType.Int);
            returnParameter.Direction = ParameterDirection.Output;

            sqlcmd.Parameters.Add(returnParameter);

            try
            {
                if (sqlCon.State != ConnectionState.Open)
                {
                    sqlCon.Open();
                }

                sqlcmd.ExecuteNonQuery();
                return (int)returnParameter.Value;
            }
            catch (Exception ex)
            {
                // Every failure, including a failed Open, is rethrown with this fixed message plus
                // the original text.
                throw new Exception("Serialisation database likely to contain double entries, do cleanup: " + ex.Message);
            }
            finally
            {
                if (sqlCon.State != ConnectionState.Closed)
                {
                    sqlCon.Close();
                }
            }
        }

        public void StoreXml(string xmlContent, int itemIndex)
        {
            SqlCommand sqlcmd = new SqlCommand();
            SqlConnection sqlCon = new SqlConnection(ConnectionString);
            sqlcmd.Connection = sqlCon;

            try
            {
                if (sqlCon.State != ConnectionState.Open)
                {
                    sqlCon.Open();
                }

                // Counts first to choose between update and insert, using the same open
                // connection.
                int count = 0;
                sqlcmd.CommandText = "SELECT Count(*) FROM [XmlStorage] WHERE Id = @Id";
                sqlcmd.Parameters.Add(new SqlParameter("@Id", itemIndex));
                count = (int)sqlcmd.ExecuteScalar();
                // Cleared so the next statement starts with only its own parameters.
                sqlcmd.Parameters.Clear();

                if (count != 0)
                {
                    sqlcmd.CommandText = "Update [dbo].[XmlStorage] SET [Data] = @Data WHERE [Id] = @Id";
                    sqlcmd.Parameters.Add(new SqlParameter("@Data", xmlContent));
                    sqlcmd.Parameters.Add(new SqlParameter("@Id", itemIndex));
                }
                else
                {
                    sqlcmd.CommandText = "INSERT INTO [dbo].[XmlStorage] (Id, Data)  VALUES (@Id, @Data)";
                    sqlcmd.Parameters.Add(new SqlParameter("@Id", itemIndex));
                    sqlcmd.Parameters.Add(new SqlParameter("@Data", xmlContent));
                }
                sqlcmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                throw new Exception("Cannot store Xml: " + ex.Message);
            }
            finally
            {
                if (sqlCon.State != ConnectionState.Closed)
                {
                    sqlCon.Close();
                }
            }
        }

        public bool LoadXml(ref string content, int itemIndex)
        {
            SqlCommand sqlcmd = new SqlCommand();
            SqlConnection sqlCon = new SqlConnection(ConnectionString);
            sqlcmd.Connection = sqlCon;

            sqlcmd.Parameters.Add(new SqlParameter("@Id", itemIndex));
            sqlcmd.CommandText = "SELECT [Data] FROM [dbo].[XmlStorage] WHERE [Id] = @Id";

            try
            {
                if (sqlCon.State != ConnectionState.Open)
                {
                    sqlCon.Open();
                }

                SqlDataReader reader = sqlcmd.ExecuteReader();
                // No row for the Id gives false with content unchanged, which Load passes on as a
                // miss.
                if (!reader.HasRows)
                {
                    return false;
                }

                reader.Read();
                // Only the first row's Data column is read.
                content = reader.GetString(0);
            }
            catch (Exception ex)
            {
                throw new Exception("Cannot load Xml: " + ex.Message);
            }
            finally
            {
                if (sqlCon.State != ConnectionState.Closed)
                {
                    sqlCon.Close();
                }
            }
            return true;
        }

        public bool TestDatabaseConnection(ref string errorString)
        {
            SqlConnection sqlCon = new SqlConnection(ConnectionString);
            bool ok = false;
            try
            {
                if (sqlCon.State != ConnectionState.Open)
                {
                    sqlCon.Open();
                }
                ok = true;
            }
            catch (Exception ex)
            {
                // Appends rather than overwrites, so text already in errorString is kept.
                errorString += ex.Message;
                var shownConnection = new SqlConnectionStringBuilder(ConnectionString);
                // The Password key is removed from this copy before the connection string goes
                // into the message.
                shownConnection.Remove("Password");
                errorString += $" Connection String: {shownConnection.ConnectionString} ";
                ok = false;
            }
            finally
            {
                if (sqlCon.State != ConnectionState.Closed)
                {
                    sqlCon.Close();
                }
            }
            return ok;
        }
    }
}
