/*
 * Holds one commit's id, author, message and date. The date can be read as formatted text or as a
 * dotted version whose last part is the seconds since midnight.
 */
namespace DORLERO
{
	public class AGProjectCommit
	{
		internal System.DateTimeOffset _CommitDate;

		public System.DateTime CommitDate
		{
			get
			{
				return _CommitDate.DateTime;
			}
			set
			{
				_CommitDate = value;
			}
		}

		public string CommitDateAsString
		{
			get { return _CommitDate.ToString("yyyy/MM/dd HH:mm:ss"); }
		}

		public string CommitDateAsVersion
		{
			get
			{
				// For example, 00:01:40 gives 100, written as 00100.
				var time_secs = (_CommitDate.Hour * 60 + _CommitDate.Minute) * 60 + _CommitDate.Second;
				return _CommitDate.ToString("yyyy.MM.dd") + "." + time_secs.ToString().PadLeft(5, '0');
			}
		}

		public string CommitId = string.Empty;
		public string Author = string.Empty;
		public string Message = string.Empty;
	}
}
