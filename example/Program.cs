// Does the desktop COM client's part: dotnet run --project example -- <host> <port> <user> <password> "<sql>" [values…]
using System;
using KAcRptGPBD;

public static class Program
{
    public static int Main(string[] args)
    {
        using (KAcRptGP servidor = new KAcRptGP())
        {
            servidor.Set_Appserver(args[0], args[1]);
            object datos;
            string error;
            // Only a result of 1 stops the run; any other result goes on to the query.
            if (servidor.ProgramLogin(new object[] { args[2], args[3] }, out datos, out error) == 1)
            {
                Console.WriteLine("ProgramLogin: " + error);
                return 1;
            }
            // Everything after the password is passed on, all as strings: the SQL first, then its
            // values for ?1, ?2 and so on. With h 600 u p "SELECT ?1" 7 this gives { "SELECT ?1",
            // "7" }.
            object[] sql = new object[args.Length - 4];
            Array.Copy(args, 4, sql, 0, sql.Length);
            if (servidor.EjecutarSQL(sql, out datos, out error) == 1)
            {
                Console.WriteLine("EjecutarSQL: " + error);
            }
            else
            {
                foreach (object[] fila in (object[])datos)
                {
                    Console.WriteLine(string.Join(" | ", fila));
                }
            }
            Console.WriteLine("BuscarFechaServidor: " + servidor.BuscarFechaServidor());
        }
        return 0;
    }
}
