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

        private object res = null;

        void bgw_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            if (queryComplete != null)
            {
                queryComplete(this, null);
            }
        }

        protected abstract object LoadDataProc(params object[] args);

        private EventHandler queryComplete = null;
        void bgw_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            res = LoadDataProc(args);
        }

        #region IObjAsyncLoader Members

        public void StartQuery(params object[] args)
        {
            bgw.RunWorkerAsync();
        }

        public object Data
        {
            get { return res; }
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
