/*
 * Sends one grid setting (a document code, a setting name and a value) to the server through
 * GridHelper.SaveGridSettings.
 */
using Allabex.Core.Configuration;
using Allabex.Core.Data;
using Allabex.Core.DomainObjects;
using Allabex.Core.Exceptions;
using Allabex.Core.GridDescription;
using Allabex.Core.Logging; 

namespace Allabex.Core.DomainObjectsManagers
{
    public class GridController
    {

        public void SaveGridSettings(string documentCode , string SettingName, string settingValue )
        {
            // The values are passed in the order documentCode, SettingName, settingValue. The
            // label is built from the document code, so "INV" gives "INV gridSetting".
            CommandArguments commandArguments = CommandArgumentsBuilder.Create( new object[] {documentCode, SettingName, settingValue}, documentCode + " gridSetting", false );
            GridHelper helper = new GridHelper();
            DomainCommand<object> domainCommand = new DomainCommand<object>( helper.SaveGridSettings );

            DomainProxy<object> dp = new DomainProxy<object>();
            // Whatever the server returns is discarded, so the only sign of failure is an
            // exception.
            dp.ExecuteCommand( domainCommand, commandArguments );

        }
    }
}
