/*
 * Holds a response's bytes, error text and headers, with empty defaults on read and a UTF-8 text
 * view kept in step with the bytes.
 */
using System;
using System.Text;
using System.Collections.Generic;

namespace Rebar.Sauron.Util
{
    public class TestResponse
    {
        private Dictionary<String, String> responseHeaders;
        private Byte[] bytes;
        private String text;
        
        public TestResponse(Byte[] data, String error, Dictionary<String, String> responseHeaders)
        {
            this.bytes = data;
            this.Error = error;
            
            this.ResponseHeaders = responseHeaders;
        }
        
        public String Error { get; set; }
        
        /// <summary>
        /// Never returns null: a null dictionary is replaced by an empty one on read.
        /// </summary>
        public Dictionary<String, String> ResponseHeaders {
            get {
                if (this.responseHeaders == null)
                    this.responseHeaders = new Dictionary<String, String>();
                return this.responseHeaders;
            }
            set {this.responseHeaders = value;}
        }
        
        public Byte[] Bytes {
            get {
                if (this.bytes == null)
                    this.bytes = new Byte[0];
                return this.bytes;
            }
            set {
                this.bytes = value;
                // New bytes invalidate the cached text.
                this.text = null;
            }
        }
        
        public String Text {
            get {
                // Decoded once from Bytes and cached; null bytes decode as an empty string.
                if (this.text == null)
                    this.text = Encoding.UTF8.GetString(this.Bytes);
                return this.text;
            }
            set {
                this.text = value;
                // Setting the text re-encodes the bytes so both views agree.
                this.bytes = Encoding.UTF8.GetBytes(value);
            }
        }
    }
}
