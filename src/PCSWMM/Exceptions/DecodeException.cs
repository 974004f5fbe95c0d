/*
 * A serializable exception for a failed decode. It appends the data URL to the message after ": "
 * and keeps the URL so GetDataUrl can return it.
 */
using System;

namespace PCSWMM.Exceptions
{
    [Serializable]
    public class DecodeException : Exception 
    {
        private string dataURL;

        public DecodeException(string message, string dataURL) : base(message + ": " + dataURL) 
        {
            this.dataURL = dataURL;
        }

        public string GetDataUrl() 
        {
            return dataURL;
        }
    }
}
