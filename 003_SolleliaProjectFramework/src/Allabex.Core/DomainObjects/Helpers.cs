using System;
using System.Data;
using Allabex.Core.Data;

namespace Allabex.Core.DomainObjects
{
    public class RegHelper
    {
        public QueryResult GetUserType(CommandArguments args) { throw new NotImplementedException(); }
        public string VerifyDataBaseClickOnceVersion(CommandArguments args) { throw new NotImplementedException(); }
    }

    public class NavigatorHelper
    {
        public ITreeStruct<ILeaf> CreateFolder(CommandArguments args) { throw new NotImplementedException(); }
        public ITreeStruct<ILeaf> CreateSubFolder(CommandArguments args) { throw new NotImplementedException(); }
        public ITreeStruct<ILeaf> RenameFolder(CommandArguments args) { throw new NotImplementedException(); }
        public ITreeStruct<ILeaf> DeleteFolder(CommandArguments args) { throw new NotImplementedException(); }
    }

    public class ObjectMethodsManagerHelper
    {
        public object GetObjectMethods(CommandArguments args) { throw new NotImplementedException(); }
        public object ExecuteObjectMethod(CommandArguments args) { throw new NotImplementedException(); }
    }

    public class ELMHelper
    {
        public DataSet SelectCatalogs(CommandArguments args) { throw new NotImplementedException(); }
        public DataSet SelectEvents(CommandArguments args) { throw new NotImplementedException(); }
        public object Clear(CommandArguments args) { throw new NotImplementedException(); }
    }

    public class ProjectClassHelper
    {
        public ProjectClass GetProjectClass(CommandArguments args) { throw new NotImplementedException(); }
    }
}
