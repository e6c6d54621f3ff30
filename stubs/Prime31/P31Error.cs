// Stand-in for P31Error of the Prime31 core library (P31RestKit): the error a plugin reports.
namespace Prime31
{
	public class P31Error
	{
		private readonly string m_message;

		public P31Error(string message)
		{
			m_message = message;
		}

		public string message
		{
			get { return m_message; }
		}

		public override string ToString()
		{
			return "<P31Error> " + m_message;
		}
	}
}
