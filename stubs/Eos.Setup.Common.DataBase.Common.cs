// Замена библиотеки EOS Eos.Setup.Common.DataBase.Common, которой здесь нет: сервер БД
// передает работу поставщику ADO.NET, зарегистрированному под тем же именем (DbProviderFactories).
using System;
using System.Data.Common;

namespace Eos.Setup.Common.DataBase.Common
{
	public static class DbServerFactories
	{
		public static DbServerFactory GetFactory(string providerName)
		{
			return new DbServerFactory { ProviderName = providerName };
		}
	}

	public class DbServerFactory
	{
		public string ProviderName;

		public DbServer CreateServer(Action<string, object[]> log)
		{
			return new DbServer { Factory = DbProviderFactories.GetFactory(ProviderName), Log = log };
		}
	}

	public class DbServer
	{
		public DbProviderFactory Factory;
		public Action<string, object[]> Log;
		public string Name;
		public DbUser User;

		public DbConnection CreateConnection()
		{
			Log("Соединение с сервером {0}, пользователь {1}", new object[] { Name, User.Name });
			var connection = Factory.CreateConnection();
			connection.ConnectionString = new DbConnectionStringBuilder
				{ { "Server", Name }, { "User ID", User.Name }, { "Password", User.Password } }.ConnectionString;
			return connection;
		}
	}

	public class DbUser
	{
		public readonly string Name, Password;

		public DbUser(string name, string password)
		{
			Name = name;
			Password = password;
		}
	}
}
