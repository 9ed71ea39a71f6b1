/*
 * Holds a file name and a flag for deleting that file when done.
 */
namespace GartaRix.IM.Models
{
	public class Attachment
	{

		public string FileName
		{
			get;
			set;
		}

		public bool DeleteWhenDone
		{
			get;
			set;
		}

	} // class Attachment
}
