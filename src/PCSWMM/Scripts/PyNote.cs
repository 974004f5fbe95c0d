/*
 * Gives a read-only view of a note's author, creation date and contents, each of which is null
 * when no note was supplied.
 */
using System;

namespace PCSWMM.Scripts
{
    /// <summary>
    /// Describes the properties of a note
    /// </summary>
    public class PyNote
    {
        internal TNote Note { get; }

        public string Author { get { return Note?.Author; } }
        public DateTime? CreateDate { get { return Note?.CreateDate; } }
  
        public string Contents { get { return Note?.Contents; } }

        internal PyNote(TNote note)
        {
            this.Note = note;
        }
    }
}
