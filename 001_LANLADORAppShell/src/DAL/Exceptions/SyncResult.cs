/*
 * Per-record outcome of a sync operation: table, operation, status, record, error text, exception
 * and managed flag.
 */
using System;

namespace LANLADOR.AppShell.DAL.Exceptions
{
    public class SyncResult
    {
        public string Table { get; set; }
        public string Operation { get; set; }
        public string Status { get; set; }
        public string Record { get; set; }
        public string Error { get; set; }
        public Exception Exception { get; set; }
        public bool IsManagedException { get; set; }
    }
}
