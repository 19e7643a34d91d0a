/*
 * Gives types a dispose pattern: Dispose() and the finalizer both call the virtual Dispose(bool),
 * which subclasses override and chain to base.
 */
using System;

namespace Zallano.Foundations.Common.Objects
{
    public class DisposableObject : IDisposable
    {
        #region Finalizer (destructor)

        ~DisposableObject()
        {
            Dispose(false);
        }

        #endregion

        #region Protected methods

        protected virtual void Dispose(bool disposing)
        {
            if (!disposing)
                return;

            // Reached only from Dispose(), so a disposed object skips finalization.
            GC.SuppressFinalize(this);
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
        }

        #endregion
    }
}
