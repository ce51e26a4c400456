/*
 * Runs a domain command and returns its typed result, either by calling the delegate in this
 * process or by sending the delegate's assembly, type and method names to a service and rebuilding
 * the reply. A cache for the DomainObject type, keyed only by the arguments' Code, is checked
 * first and filled afterwards. Both steps happen only when the application setting and the call's
 * own IsCaching flag are both true. A remote reply may be compressed, and it may be either a
 * ServiceResult wrapper with an error flag and inner exception or the object serialized directly.
 */
using System;
using Allabex.Core.ServiceHelper;
using Allabex.Core.Utils;
using System.Reflection;
using Allabex.Core.DomainObjects;
using Allabex.Core.Logging;
using Allabex.Core.Configuration;
using Allabex.Core.Caching;

namespace Allabex.Core.DomainObjectsManagers
{
    /// <summary>
    /// Класс представляющий прокси объект котрый является конечным потребителем вебсервиса.
    /// </summary>
    /// <typeparam name="DomainObject">Объект который запрашиваеи в домене и может быть описан
    /// методом интерфейса DomainObjectBase</typeparam>
    public class DomainProxy<DomainObject> where DomainObject : class
    {
        /// <summary>
        /// Является ли объект закэшированым.             
        /// </summary>
        /// <param name="arguments">Аргументы вызова.</param>
        private static bool IsCached( CommandArguments arguments )
        {
            // Each cache helper rejects null arguments because the key is read from
            // arguments.Code.
            if(arguments == null)
                throw new Exception("Невозможно проверить наличие объекта в кэше, т.к. аргументы команды не инициализированы.");

            Cache<DomainObject> cache = new Cache<DomainObject>();
            return cache.IsCached( arguments.Code );
        }

        /// <summary>
        /// Поместить в кэш.
        /// </summary>
        /// <param name="arguments">Аргументы вызова.</param>
        /// <param name="domainObject">Объект сервиса.</param>
        private static void PutToCache( CommandArguments arguments, DomainObject domainObject )
        {
            if(arguments == null)
                throw new Exception("Невозможно сохранить объекта в кэш, т.к. аргументы команды не инициализированы.");

            if (domainObject == null)
                throw new Exception("Невозможно сохранить объекта в кэш, т.к. объект не инициализирован.");

            Cache<DomainObject> cache = new Cache<DomainObject>();
            cache.Add(arguments.Code, domainObject);
        }

        /// <summary>
        /// Получить из Кэша.
        /// </summary>
        /// <param name="arguments">Аргументы вызова</param>
        private static DomainObject GetFromCache(CommandArguments arguments)
        {
            if (arguments == null)
                throw new Exception("Невозможно получить объекта из кэша, т.к. аргументы команды инициализированы."); 
            
            Cache<DomainObject> cache = new Cache<DomainObject>();
            return cache.Get(arguments.Code);
        }

        /// <summary>
        /// Метод по преобразованию вызова в запрос к вебсервису.
        /// </summary>
        /// <param name="domainCommand">Выполняемая команда.</param>
        /// <param name="arguments">Аргументы вызова.</param>
        public DomainObject ExecuteCommand( DomainCommand<DomainObject> domainCommand, CommandArguments arguments )
        {
            if(domainCommand == null)
                throw new Exception("Невозможно выполнить неинициализированную команду.");

            if(arguments == null)
                throw new Exception("Невозможно выполнить команду, аргументы не инициализированны.");

            // A cache hit returns before any execution, so calls that share a Code but differ in
            // Arguments get the same object back.
            if (CoreSettings.App.IsCaching == true && arguments.IsCaching == true && DomainProxy<DomainObject>.IsCached(arguments) == true)
                return DomainProxy<DomainObject>.GetFromCache(arguments);

            DomainObject domainObject;

            // Direct mode calls the delegate in this process and never uses the service,
            // compression or ServiceResult path.
            if( CoreSettings.App.IsDirectWorking )
            {
                domainObject = domainCommand(arguments);

                /* переместить в кэшированный сервис */
                if (CoreSettings.App.IsCaching == true && arguments.IsCaching == true && domainObject != null)
                    DomainProxy<DomainObject>.PutToCache(arguments, domainObject);

                return domainObject;                
            }

            // Remote mode reads domainCommand.Target, so the delegate must be bound to an
            // instance. A delegate to a static method has a null Target and throws here.
            string methodName               = domainCommand.Method.Name;
            string typeName                 = domainCommand.Target.GetType().ToString();
            AssemblyName assemblyName       = domainCommand.Target.GetType().Assembly.GetName();

            byte[] arrByte = ServiceHelper.ServiceHelper.ExecuteServiceCommand( assemblyName.ToString(),
                typeName, methodName, CoreSettings.App.ImplementCompression, arguments );

            // An empty reply is passed on without decompression. A compressed reply that cannot be
            // unpacked is wrapped in an exception with the original as its inner exception.
            if (arrByte.GetLength(0) > 0 && CoreSettings.App.ImplementCompression)
            {
                try
                {
                    arrByte = KSZipHandler.Decompress(arrByte);
                }
                catch (Exception ex)
                {
                    throw new Exception("Не удалось разархивировать полученные данные.", ex);
                }
            }

            ServiceResult result = null;
            bool isNotServiceResult = false;
            
            // A failed read as ServiceResult is not treated as an error. It means the reply holds
            // the bare object, which is read in the next step.
            try
            {
                result = ObjectSerializer.Deserialize(arrByte, typeof(ServiceResult)) as ServiceResult;
            } 
            catch(Exception)
            {
                isNotServiceResult = true;
            }

            if (isNotServiceResult)
            {
                domainObject = ObjectSerializer.Deserialize(arrByte, typeof(DomainObject)) as DomainObject;
            }
            else
            {
                // A ServiceResult that reads as null, or whose error flag is set, ends the call
                // with an ApplicationException carrying the service's exception.
                if (result == null)
                    throw new ApplicationException("В результате выполнения веб-метода получено пустое значение!");

                if (result.error)
                    throw new ApplicationException("Ошибка при выполнении веб-метода.", result.e);

                // With the as-cast, a payload of another type yields null instead of throwing. A
                // null result is then not cached.
                domainObject = result.result as DomainObject;
            }

            /* переместить в кэшированный сервис */
            if (CoreSettings.App.IsCaching == true && arguments.IsCaching == true && domainObject != null)
                DomainProxy<DomainObject>.PutToCache(arguments, domainObject);

            // The result can be null on the remote path, so callers must handle that case.
            return domainObject;
        }
    }
}
