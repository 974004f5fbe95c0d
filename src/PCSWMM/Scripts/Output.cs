/*
 * Two TextWriter sinks for script output. ConsoleOutput streams each write into a text box,
 * marshalling the append onto the box's parent control thread with BeginInvoke. WindowOutput
 * buffers every write in memory and passes the whole text, tagged with ScriptName, to the main
 * form's log when ShowLog is called.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace PCSWMM.Scripts
{
    class ConsoleOutput : TextWriter
    {
        private TextBoxBase txtOutput;

        public ConsoleOutput(TextBoxBase txtOutput)
        {
            this.txtOutput = txtOutput;
        }

        public override Encoding Encoding
        {
            get { return Encoding.Default; }
        }

        public void AppendText(string text)
        {
            Write(text);
        }

        /// <summary>
        /// Whether the output box is on screen, so text written here is seen (its parent, which
        /// takes the writes, has a window).
        /// </summary>
        public bool IsOpen
        {
            get { return !txtOutput.IsDisposed && txtOutput.Visible && txtOutput.Parent?.IsHandleCreated == true; }
        }

        /// <summary>
        /// BeginInvoke queues the append and returns at once, so text appears later on the UI
        /// thread. A null parent drops the text, and exceptions raised while queuing, such as a
        /// parent without a window handle, are only printed to the console.
        /// </summary>
        public override void Write(string context)
        {
            try
            {
                txtOutput.Parent?.BeginInvoke(new Action(() => { 
                // Each "\r\r\n" is turned into "\r\n" before the text is appended and the caret is
                // scrolled into view.
                if (context != null && context.Contains("\r\r\n"))
                {
                        context = context.Replace("\r\r\n", "\r\n");                     
                    }
                    txtOutput.AppendText(context);
                    txtOutput.ScrollToCaret();
                }));
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
    }
    class WindowOutput:TextWriter
    {
        StringBuilder logText;
        internal string ScriptName { get; set; }
        public WindowOutput()
        {
            logText = new StringBuilder();
        }

        public override Encoding Encoding
        {
            get { return Encoding.Default; }
        }

        public override void Write(string context)
        {
            try
            {
                // AppendLine ends every Write call with a line break, so Write("a") followed by
                // Write("b") buffers "a" and "b" on separate lines.
                logText.AppendLine(context);
            }
            catch(Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Sends nothing when the buffer is empty. The buffer is not cleared afterwards, so a
        /// second call sends the same text again.
        /// </summary>
        public void ShowLog()
        {
            if (logText.Length > 0)
            {
                AppContext.MainForm.WriteLogMessage(logText.ToString(), ScriptName);
            }
            
        }
    }

    
}
