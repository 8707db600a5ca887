/*
 * Holds a test type's Id, which is its primary key, and its text, which ToString returns. The
 * parameterless constructor lets SQLite create instances from rows.
 */
using System;
using LANLADOR.AppShell.DAL.DataStorage.Interfaces;
using SQLite;

namespace LANLADOR.AppShell.DAL.DataStorage
{
    public class TestType : ITestType
    {
        [PrimaryKey]
        public string Id
        {
            get;
            set;
        }

        public string Text
        {
            get;
            set;
        }

        public override string ToString()
        {
            return Text;
        }

        public TestType(String id, String text)
        {
            Id = id;
            Text = text;
		}

        public TestType() { } 
    } 
}
