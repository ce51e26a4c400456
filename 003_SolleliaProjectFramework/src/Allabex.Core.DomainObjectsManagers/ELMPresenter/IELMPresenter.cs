using System;
using System.Data;

namespace Allabex.Core.DomainObjectsManagers.ELMPresenter
{
    /// <summary>
    /// User Programms ObjectManager IELMPresenter
    /// </summary>
    internal interface IELMPresenter
    {
		#region ObjectHaving Attribute Accessors
        /// <summary>
        /// Property wrapper for field Periodstart
        /// </summary>
        DateTime Periodstart {get; set;} 
        
        /// <summary>
        /// Property wrapper for field Periodend
        /// </summary>
        DateTime Periodend {get; set;} 
        
        /// <summary>
        /// Property wrapper for field Pcname
        /// </summary>
        string Pcname {get; set;} 
        
        /// <summary>
        /// Property wrapper for field Username
        /// </summary>
        string Username {get; set;} 
        
        /// <summary>
        /// Property wrapper for field Obj
        /// </summary>
        string Obj {get; set;} 
        
        /// <summary>
        /// Property wrapper for field Message
        /// </summary>
        string Message {get; set;} 
        
        /// <summary>
        /// Property wrapper for field Eventtype
        /// </summary>
        Nullable<byte> Eventtype {get; set;} 
        
        /// <summary>
        /// Property wrapper for field Action
        /// </summary>
        string Action {get; set;} 
        
        /// <summary>
        /// Property wrapper for field Category
        /// </summary>
        string Category {get; set;} 
        
        /// <summary>
        /// Property wrapper for field SortColumn
        /// </summary>
        string SortColumn {get; set;} 
        
        /// <summary>
        /// Property wrapper for field SortAsc
        /// </summary>
        bool SortAsc {get; set;} 
        
        /// <summary>
        /// Property wrapper for field PagesAvailable
        /// </summary>
        int PagesAvailable {get;} 
        
        /// <summary>
        /// Property wrapper for field RecInPage
        /// </summary>
        int RecInPage {get;} 
        #endregion
        #region Operations
        /// <summary>
        /// Events table
        /// </summary>
        DataTable Events { get; }
        
        /// <summary>
        /// Some message for operation 'CleanEvents'
        /// </summary>
        object CleanEvents();
        
        /// <summary>
        /// Some message for operation 'CleanEvents'
        /// </summary>
        /// <param name="pbegin">Some message for param</param>
        /// <param name="pend">Some message for param</param>
        object CleanEvents(System.DateTime pbegin, System.DateTime pend);
        
        /// <summary>
        /// Some message for operation 'RefreshCategories'
        /// </summary>
        void RefreshCategories();
        
        /// <summary>
        /// Some message for operation 'GetFirstEvents'
        /// </summary>
        /// <param name="recInPage">Some message for param</param>
        void GetFirstEvents(int recInPage);
        
        /// <summary>
        /// Some message for operation 'GetNextEvents'
        /// </summary>
        /// <param name="PageNo">Some message for param</param>
        void GetNextEvents(int PageNo);
        #endregion
    }
}
