/*
 * Sends one text message to a list of phone numbers, either as a script step through Run or
 * directly through the static SendMessage. Each distinct number gets its own MessageSender with a
 * fixed subject and the shared body, and its send is started without being awaited.
 */
using PCSWMM;
using System.Collections.Generic;

namespace PCSWMM.Scripts
{
    class ScriptSendSMS: ScriptBase
    {
        private string textBody;
        private List<string> phoneNumbers;
        internal ScriptSendSMS(string textBody, List<string> phoneNumbers) 
        {
            this.textBody = textBody;
            this.phoneNumbers = phoneNumbers;
        }

        internal override void Run() {
            SendMessage(phoneNumbers, textBody);
        }

        internal static void SendMessage(List<string> phoneNumbers, string textBody)
        {
            // A null or empty list sends nothing.
            if (phoneNumbers != null && phoneNumbers.Count > 0)
            {
                //Remove duplicates
                Dictionary<string, int> steps = new Dictionary<string, int>();
                for (int i = 0; i < phoneNumbers.Count; i++)
                {
                    string key = phoneNumbers[i];
                    // Only the first occurrence of a number is sent. For [a, b, a], two messages
                    // go out, and the dictionary keeps index 0 for a and 1 for b.
                    if (!steps.ContainsKey(key))
                    {
                        steps.Add(key, i);
                        getMessageObject(key, textBody).SendSmsAsync();
                    }
                }
            }
        }

        private static MessageSender getMessageObject(string phoneNumber, string body)
        {
            MessageSender objMessage = new MessageSender();
            objMessage.Subject = "PCSWMM SMS service";
            objMessage.Body = body;
            objMessage.Recipient = phoneNumber;
            return objMessage;
        }
    }
}
