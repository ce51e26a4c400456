namespace Allabex.Core.ObjectMethodsManager
{
    /// <summary>
    /// Provides get param methods for ObjectMethodsManager
    /// </summary>
    public interface IObjectMethodParamProvider
    {
        /// <summary>
        /// Gets parameters value
        /// </summary>
        /// <param name="parName">param name</param>
        object GetParamVal(string parName);
    }
}
