// Заглушка ClickOnce (System.Deployment.Application.ApplicationDeployment) для запуска под Mono,
// где System.Deployment.dll пуста. Приложение здесь никогда не развёрнуто через ClickOnce.
using System;

namespace System.Deployment.Application
{
    /// <summary>
    /// Сведения о развёртывании ClickOnce: вне ClickOnce приложение не развёрнуто по сети.
    /// </summary>
    public class ApplicationDeployment
    {
        /// <summary>
        /// Развёрнуто ли приложение через ClickOnce (здесь всегда нет).
        /// </summary>
        public static bool IsNetworkDeployed
        {
            get { return false; }
        }

        /// <summary>
        /// Текущее развёртывание: недоступно, если приложение не развёрнуто по сети.
        /// </summary>
        public static ApplicationDeployment CurrentDeployment
        {
            get { throw new InvalidDeploymentException("Приложение не развёрнуто через ClickOnce."); }
        }

        /// <summary>
        /// Версия развёртывания.
        /// </summary>
        public Version CurrentVersion
        {
            get { return null; }
        }

        /// <summary>
        /// Адрес обновления.
        /// </summary>
        public Uri UpdateLocation
        {
            get { return null; }
        }
    }

    /// <summary>
    /// Ошибка обращения к развёртыванию, которого нет.
    /// </summary>
    public class InvalidDeploymentException : Exception
    {
        public InvalidDeploymentException(string message) : base(message)
        {
        }
    }
}
