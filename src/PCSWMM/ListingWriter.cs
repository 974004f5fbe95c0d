/*
 * Runs each line through the base rule parser and collects every message reported through
 * ErrorHandler into one text listing.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace PCSWMM
{
    internal class ListingWriter : ControlRuleParser
    {
        public ListingWriter(PCSWMM.EPANET.TProject2 project) : base(project)
        {



            ErrorHandler = new Action<string>(AppendMessage);



            listing = new StringBuilder();
        }




        private void AppendMessage(string message)
        {
            listing.AppendLine(message);
        }
        internal void WriteAll(List<string> lines, out string text)
        {

            for (int i = 0; i < lines.Count; i = i + 1)
            {
                // Line numbers passed are 1-based. The listing is never cleared, so text
                // accumulates across calls.
                base.ParseLine(lines[i], i + 1, 0);
            }

            text = listing?.ToString();


        }

        private StringBuilder listing;
    }
}
