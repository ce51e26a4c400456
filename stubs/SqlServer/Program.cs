// Заглушка SQL Server для проекта Allabex: принимает соединения System.Data.SqlClient (TDS 7.4, без шифрования)
// на локальном порту и выполняет SQL в SQLite. Настоящий SQL Server здесь запустить нельзя.
// Запуск: mono SqlServerStandIn.exe ПОРТ ФАЙЛ_SQLITE ЛОГИН ПАРОЛЬ СХЕМА.sql
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Allabex.Stubs.SqlServer
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length != 5)
            {
                Console.Error.WriteLine("Использование: SqlServerStandIn.exe ПОРТ ФАЙЛ_SQLITE ЛОГИН ПАРОЛЬ СХЕМА.sql");
                return 2;
            }

            Engine engine = new Engine(args[1], args[4]);
            TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            Console.WriteLine("Заглушка SQL Server слушает порт " + args[0]);

            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                TdsSession session = new TdsSession(client, engine, args[2], args[3]);
                new Thread(session.Run) { IsBackground = true }.Start();
            }
        }
    }
}
