// Stand-ins for the servers that the site talks to, for trying and testing it on this machine:
//   Stubs sql PORT SCHEMA.sql [MORE.sql ...]   Microsoft SQL Server (SqlServer.cs)
//   Stubs http PORT ACCOUNTS.txt SMS.log       the SMS gateway and the exam portal's sign-in check (Portal.cs)
switch (args[0])
{
    case "sql":
        SqlServer.Run(int.Parse(args[1]), args[2..]);
        break;
    case "http":
        Portal.Run(int.Parse(args[1]), args[2], args[3]);
        break;
}
