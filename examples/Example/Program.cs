// Does a caller's part: dotnet run --project examples/Example -- HOST PORT USER
using System;
using KNmSapueBD;

using (var server = new KNmSapue())
{
    server.Set_Appserver(args[0], args[1]);
    // ProgramLogin gives 1 on failure, with the reason in its error output, so the example stops
    // before making any call that needs a logged-in session.
    if (server.ProgramLogin(new object[] { args[2] }, out _, out string error) == 1)
    {
        Console.WriteLine("Login failed: " + error);
        return;
    }
    server.EjecutarSQL(new object[] { "CREATE TABLE IF NOT EXISTS ciudades (codigo, nombre)" }, out _, out _);
    server.EjecutarSQL(new object[] { "INSERT INTO ciudades VALUES (?, ?)", 11, "Bogota" }, out _, out _);
    object parameters = DBNull.Value, owner = null;
    // An empty command text and Count -1 ask for the whole table with no row limit; count receives
    // how many rows came back.
    var rows = (object[])server.AS_GetRecords("ciudades", -1, out int count, 0, "", ref parameters, ref owner);
    Console.WriteLine(count + " rows in ciudades:");
    foreach (object[] row in rows)
        Console.WriteLine("  " + string.Join(", ", row));
    Console.WriteLine("Server date: " + server.BuscarFechaServidor());
}
