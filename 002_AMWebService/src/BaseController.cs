using System;
using System.Web;
using log4net;

using AccessManagerCore;

namespace AMWebService
{
    /// <summary>
    /// Base for controllers that hold disposable members. Subclasses release managed members in
    /// Dispose(bool) only when disposing is true.
    /// </summary>
    public abstract class BaseController : IDisposable
    {
        #region Disposing Pattern Implementation
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // get rid of managed resources
            }
            // get rid of unmanaged resources
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~BaseController()
        {
            // Do not re-create Dispose clean-up code here.
            // Calling Dispose(false) is optimal in terms of
            // readability and maintainability.
            Dispose(false);
        }

        #endregion
      
        public void Dispose()
        {
            // Do not change this code. Put clean-up code in Dispose(bool disposing) above.
            Dispose(true);
            // Stops the finalizer once Dispose has run, so Dispose(false) does not run a second
            // time.
            GC.SuppressFinalize(this);
        }
    }
}
