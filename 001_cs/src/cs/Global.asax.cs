/*
 * At application start, creates a default logger at DEBUG level.
 */
using System;
using Allabex.Core.Logging;

namespace ASP
{

	public class global_asax : System.Web.HttpApplication
	{

		/// <summary>
		/// ASP.NET calls this by name once, before requests arrive.
		/// </summary>
		private void Application_Start(object sender, System.EventArgs e)
		{
			Loggers.CreateDefaultLogger(Loggers.LogLevel.DEBUG);
		}
	}
}
