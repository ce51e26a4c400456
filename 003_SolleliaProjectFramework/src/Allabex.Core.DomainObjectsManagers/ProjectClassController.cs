/*
 * Builds a command around ProjectClassHelper.GetProjectClass and runs it through DomainProxy.
 */
using Allabex.Core.DomainObjects;
using Allabex.Core.Logging;
using System;

namespace Allabex.Core.DomainObjectsManagers
{
    /// <summary>
    /// Позволяет получить инициализированый объект доменной модели.
    /// </summary>
    public class ProjectClassController
    {
        /// <summary>
        /// Получить инициализированый объект доменной модели.
        /// </summary>
        public static ProjectClass GetProjectClass()
        {
            // Caching is off for this call, so each call runs the command again and the fixed
            // "PROJECT_CLASS" code is never used as a cache key.
            CommandArguments commandArguments   = CommandArgumentsBuilder.Create(new Object[] {}, "PROJECT_CLASS", false);
            ProjectClassHelper helper           = new ProjectClassHelper();
            DomainCommand<ProjectClass> command = new DomainCommand<ProjectClass>(helper.GetProjectClass);
            DomainProxy<ProjectClass> proxy     = new DomainProxy<ProjectClass>(); 

            Loggers.Main.Info("Получение объекта инициализации комплекса " + commandArguments);
            return proxy.ExecuteCommand(command, commandArguments);
        }
    }
}
