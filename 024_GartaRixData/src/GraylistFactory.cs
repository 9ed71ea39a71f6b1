using System;

namespace GartaRix.Data
{
    /// <summary>
    /// Numbers on the graylist, sent through a queue of their own. Connection handling as in the
    /// other factories.
    /// </summary>
    public class GraylistFactory : TableAdapterFactory<EFaxDataSetTableAdapters.EFaxGraylistTableAdapter>
    {
        public GraylistFactory()
            : base("Graylist")
        {
        }

        /// <summary>
        /// False when the connection or the query fails, as for the blacklist.
        /// </summary>
        public bool IsGraylisted(string number)
        {
            if (!Connect())
                return false;

            try
            {
                return (int)_adapter.GetGraylistNumber(number) > 0;
            }
            catch
            { }
            return false;
        }
    }
}
