/*
 * Extends FileSystemWatcher so that each watcher carries the Queue settings it belongs to.
 */
using System.IO;

namespace GartaRix.Integration.Service.Models
{
    public class FileSystemQueue : FileSystemWatcher
    {
        public Queue Queue { get; set; }
    }
}
