using System.Collections.Generic;
using WelsaRix.Common;

namespace WelsaRix.FaxServer
{
    /// <summary>
    /// A module (board) of the fax driver and the channels the server handed to it.
    /// </summary>
    public class FaxModule
    {
        public List<FaxChannel> FaxChannels = new List<FaxChannel>();

        private readonly int _module;
        private readonly int _channels;

        public FaxModule(FaxDriver faxDriver, int module)
        {
            _module = module;
            ModuleInfo info = new ModuleInfo();
            if (faxDriver.GetModuleInfo(module, ref info) != 0)
            {
                _channels = info.Channels;
            }
        }

        /// <summary>
        /// Channels the driver reports for this module.
        /// </summary>
        public int Channels { get { return _channels; } }

        public override string ToString()
        {
            return "module " + _module;
        }
    }
}
