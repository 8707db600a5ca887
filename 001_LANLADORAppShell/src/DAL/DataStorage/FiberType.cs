using System;
using SQLite;

namespace LANLADOR.AppShell.DAL.DataStorage
{
	public class FiberType
    {

        [PrimaryKey]
        public string Id { get; set; }

        public string Text { get;set; }

        public string FiberModeId { get;set; }

        public override string ToString()
        {
            return Text;
        }

        public FiberType() { }

        /// <summary>
        /// Stores only the mode's Id; a null mode throws here.
        /// </summary>
        public FiberType(String id, String text, FiberMode mode)
        {
            Id = id;
            Text = text;
            FiberModeId = mode.Id;
		}

        
    } 
}
