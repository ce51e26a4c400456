/*
 * Base class that runs a subclass's LoadDataProc on a BackgroundWorker with the arguments given to
 * the constructor. StartQuery starts the worker; on completion the result args are stored for
 * Data, and then QueryComplete subscribers run.
 */
using System;

namespace Allabex.MsgBox
{
    public abstract class ObjAsyncLoaderTemplate : IObjAsyncLoader
    {   
        private object[] args;
        private readonly System.ComponentModel.BackgroundWorker bgw = new System.ComponentModel.BackgroundWorker();

        public ObjAsyncLoaderTemplate(object[] args)
        {
            bgw.DoWork += new System.ComponentModel.DoWorkEventHandler(bgw_DoWork);
            bgw.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(bgw_RunWorkerCompleted);
            this.args = args;
        }

        private System.ComponentModel.RunWorkerCompletedEventArgs res = null;

        void bgw_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            // Stored before raising, so handlers can already read Data; the raw args are passed
            // on, so handlers may cast them to read Error.
            res = e;
            if (queryComplete != null)
            {
                queryComplete(this, e);
            }
        }

        protected abstract object LoadDataProc(params object[] args);

        private EventHandler queryComplete = null;
        void bgw_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            e.Result = LoadDataProc(args);
        }

        #region IObjAsyncLoader Members

        public void StartQuery(params object[] args)
        {
            // Runs with the constructor's args; starting again while the worker is busy throws
            // InvalidOperationException.
            bgw.RunWorkerAsync();
        }

        public object Data
        {
            // Null until the first run completes; Result rethrows if LoadDataProc threw.
            get { return res == null ? null : res.Result; }
        }
        public event EventHandler QueryComplete
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add { queryComplete += value; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove { queryComplete -= value; }
        }
        #endregion
    }
}
