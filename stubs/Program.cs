// Stand-ins for the servers that the site talks to, for trying and testing it on this machine:
//   Stubs sql PORT SCHEMA.sql [MORE.sql ...]   Microsoft SQL Server (SqlServer.cs)
switch (args[0])
{
    case "sql":
        SqlServer.Run(int.Parse(args[1]), args[2..]);
        break;
}
