/*
 * Keeps an undo history of edits to a document's Mitgliederliste. Commands.doIt drops any undone
 * commands, appends the new one and runs it; undo reverts the command at index and steps back;
 * redo steps index forward. Each Cmd subclass stores the document in doIt and reverts its own
 * change in undoIt, using list positions recorded when it ran, so undos must follow the reverse
 * order of application for those positions to hold.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DTAus
{
    abstract class Cmd 
    {
        /// <summary>
        /// Set only by doIt, so a command must be applied before undoIt can use it.
        /// </summary>
        protected DTAUSDocument1 doc;

        protected Cmd() 
        {
        }

        public virtual void doIt(DTAUSDocument1 doc)
        {
            this.doc = doc;
        }

        public abstract void undoIt();
        public void redoIt()
        { 
        }
    }

    /// <summary>
    /// Linear undo history; index points at the last applied command and starts at -1 on an empty
    /// list.
    /// </summary>
    class Commands
    {
        private List<Cmd> commands;
        private int index;

        public Commands()
        {
            commands = new List<Cmd>();
            index = -1;
        }


        public void doIt(DTAUSDocument1 doc, Cmd cmd)
        { 
            // if commands behind index
            while (commands.Count - 1 > index)
            {
                commands.RemoveAt(commands.Count - 1);
            }
            commands.Add(cmd);
            index++;
            cmd.doIt(doc);
        }

        public void undo()
        {
            // At index -1 nothing has been applied, and undo does nothing.
            if (index >= 0 && index < commands.Count)
            {
                commands[index].undoIt();
                index--;
            }
        }

        public void redo()
        {
            // Moves forward only while undone commands are still stored after index.
            if (index < commands.Count - 1)
            {
                index++;
                commands[index].redoIt();
            }
        }
    }

    class CmdPrepareDelete : Cmd
    {
        public int index;

        public CmdPrepareDelete(int index)
        {
            this.index = index;
        }

        public override void doIt(DTAUSDocument1 doc)
        {
            base.doIt(doc);
            // A toggle, so undoIt repeats the same toggle to restore the flag.
            doc.Mitgliederliste[index].Deleted = !doc.Mitgliederliste[index].Deleted;
        }

        public override void undoIt()
        {
            doc.Mitgliederliste[index].Deleted = !doc.Mitgliederliste[index].Deleted;
        }
    }


    class CmdEnable : Cmd
    {
        public int index;

        public CmdEnable(int index)
        {
            this.index = index;
        }

        public override void doIt(DTAUSDocument1 doc)
        {
            base.doIt(doc);
            doc.Mitgliederliste[index].Enabled = !doc.Mitgliederliste[index].Enabled;
        }

        public override void undoIt()
        {
            doc.Mitgliederliste[index].Enabled = !doc.Mitgliederliste[index].Enabled;
        }
    }
    
    class CmdDelete : Cmd
    {
        public int index;
        public Mitgliedsdaten altDaten;

        public CmdDelete(int index)
        {
            this.index = index;
        }

        public override void doIt(DTAUSDocument1 doc)
        {
            base.doIt(doc);
            // Keeps the removed object so undoIt can insert it back at the same position.
            altDaten = doc.Mitgliederliste[index];
            doc.Mitgliederliste.RemoveAt(index);
        }

        public override void undoIt()
        {
            doc.Mitgliederliste.Insert(index, altDaten);
        }
    }


    class CmdChangeData : Cmd
    {
        public int index;
        public Mitgliedsdaten altDaten;
        public Mitgliedsdaten neuDaten;

        public CmdChangeData(int index, Mitgliedsdaten neueDaten)
        {
            this.index = index;
            this.neuDaten = neueDaten;
        }

        public override void doIt(DTAUSDocument1 doc)
        {
            base.doIt(doc);
            altDaten = doc.Mitgliederliste[index];
            doc.Mitgliederliste[index] = neuDaten;
        }

        public override void undoIt()
        {
            // altDaten is set only by doIt, so undoing an unapplied change leaves the list
            // untouched.
            if (altDaten != null)
            {
                doc.Mitgliederliste[index] = altDaten;
            }
        }
    }

    class CmdAddData : Cmd
    {
        public int index;
        public Mitgliedsdaten neuDaten;

        public CmdAddData(int index, Mitgliedsdaten neueDaten)
        {
            this.index = index;
            this.neuDaten = neueDaten;
        }

        public override void doIt(DTAUSDocument1 doc)
        {
            base.doIt(doc);
            doc.Mitgliederliste.Add(neuDaten);
            // Replaces the constructor's index with the actual position. Add appends, so IndexOf
            // gives the new last slot, unless the same object is already in the list, since
            // Mitgliedsdaten compares by reference.
            index = doc.Mitgliederliste.IndexOf(neuDaten);
        }

        public override void undoIt()
        {
            doc.Mitgliederliste.RemoveAt(index);
        }
    }
}
