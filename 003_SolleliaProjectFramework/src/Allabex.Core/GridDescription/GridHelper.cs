using System;
using Allabex.Core.DomainObjects;

namespace Allabex.Core.GridDescription
{
    public class GridHelper
    {
        public object SaveGridSettings(CommandArguments args) { throw new NotImplementedException(); }
    }
}
