using System.Collections.Specialized;
using System.Configuration;

namespace Allabex.Core.Configuration
{
    /// <summary>
    /// Настройки комплекса из appSettings файла конфигурации программы (со значениями по умолчанию).
    /// </summary>
    public class CoreSettings
    {
        private static readonly CoreSettings m_app = new CoreSettings(ConfigurationManager.AppSettings);

        /// <summary>
        /// Настройки текущей программы.
        /// </summary>
        public static CoreSettings App
        {
            get { return m_app; }
        }

        private CoreSettings(NameValueCollection settings)
        {
            IsSchemaCaching = ReadBool(settings["IsSchemaCaching"], true);
            IsCaching = ReadBool(settings["IsCaching"], true);
            IsDirectWorking = ReadBool(settings["IsDirectWorking"], false);
            ImplementCompression = ReadBool(settings["ImplementCompression"], true);
            int timeout;
            CommandTimeout = int.TryParse(settings["CommandTimeout"], out timeout) ? timeout : 30;
            ServiceUrl = settings["ServiceUrl"] ?? "http://localhost/Service.asmx";
        }

        private static bool ReadBool(string value, bool defaultValue)
        {
            bool result;
            return bool.TryParse(value, out result) ? result : defaultValue;
        }

        /// <summary>
        /// Кэшировать ли схемы.
        /// </summary>
        public bool IsSchemaCaching { get; set; }

        /// <summary>
        /// Время ожидания выполнения команды (с).
        /// </summary>
        public int CommandTimeout { get; set; }

        /// <summary>
        /// Включено ли кэширование результатов команд.
        /// </summary>
        public bool IsCaching { get; set; }

        /// <summary>
        /// Выполнять команды в процессе клиента, без сервера приложений.
        /// </summary>
        public bool IsDirectWorking { get; set; }

        /// <summary>
        /// Сжимать ли данные, передаваемые сервером приложений.
        /// </summary>
        public bool ImplementCompression { get; set; }

        /// <summary>
        /// Адрес веб-сервиса сервера приложений (Service.asmx).
        /// </summary>
        public string ServiceUrl { get; set; }
    }
}
