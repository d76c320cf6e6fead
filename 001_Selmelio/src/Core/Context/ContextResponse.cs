/*
 * A response that produces no output, for contexts without a real output channel: every write,
 * header, redirect and flush call is ignored, the client always reports as connected, and
 * OutputStream is null. Subclasses override only the members they need.
 */
using System.IO;


namespace Selmelio.Core.Context
{
    public class ContextResponse : iResponse
    {
        #region        "Members"
        protected iContext _CONTEXT;
        #endregion

        #region        "Constructors"
        public ContextResponse(iContext context)
        {
            _CONTEXT = context;
            // Zero is the starting status until a subclass or caller sets a real code.
            StatusCode = 0;
        }
        #endregion

        public virtual void AddHeader(string fKey, string fValue) { }

        public virtual void BinaryWrite(byte[] fData) { }

        public virtual void Clear() { }
        public virtual void Close() { }

        public virtual string ContentType { get; set; }

        public virtual void End() { }
        public virtual void Flush() { }

        public virtual bool isClientConnected()
        {
            return true;
        }

        public virtual Stream OutputStream { get; }

        public virtual void Redirect(string fURL) { }

        public virtual void Write(string fText) { }

        public virtual void WriteFile(string fURL) { }
        public virtual int StatusCode { get; set; }
    }
}
