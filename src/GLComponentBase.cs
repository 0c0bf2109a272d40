/*
 * Abstract base for a drawable component. Both Render overloads forward to the subclass's
 * DoRender, and the two-argument overload passes a null shader. Dispose and the finalizer both
 * route into the virtual Dispose(bool), which does nothing here, so subclasses own all cleanup.
 * Dispose also suppresses finalization, so the finalizer does not run again after an explicit
 * Dispose.
 */
using System;
using System.Resources;
using OpenGLCanvasBase;
using System.Runtime.ExceptionServices;

namespace OpenGLCanvas2DLib
{
    public abstract class GLComponentBase : IDisposable
    {
        protected bool m_alwaysShowLabels;
        /// <summary>
        /// activeShader is null whenever the caller uses the two-argument Render.
        /// </summary>
        protected abstract void DoRender(GLRenderingSettings renderingSettings, GLRenderingService2D renderService,
            ManagedShader activeShader);

        public bool AlwaysShowLabels
        {
            get
            {
                return m_alwaysShowLabels;
            }

            set
            {
                m_alwaysShowLabels = value;
            }
        }

        public void Render(GLRenderingSettings renderingSettings, GLRenderingService2D renderService, ManagedShader activeShader)
        {
            DoRender(renderingSettings, renderService, activeShader);
        }

        public void Render(GLRenderingSettings renderingSettings, GLRenderingService2D renderService)
        {
            DoRender(renderingSettings, renderService, null);
        }

        protected GLComponentBase()
        {
        }

        #region IDisposable Members
        /// <summary>
        /// Empty at this level; overrides receive true from Dispose and false from the finalizer.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose(bool disposing)
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~GLComponentBase()
        {
            Dispose(false);
        }
        #endregion
    }
}
