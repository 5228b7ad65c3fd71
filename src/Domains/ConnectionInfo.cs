/*
 * Plain settable record of a database connection's version, name, user id, user name and host
 * name.
 */
namespace TorvaLin.Sql.Domains
{
    internal class ConnectionInfo
    {
        public string Version { get; set; }
        public string Name { get; set; }
        public string UserId { get; set; }
        public string UserName { get; set; }
        public string HostName { get; set; }
    }
}
