/*
 * A controller is a non-static actor that holds at most one pawn. It tells the pawn when it is
 * possessed or released, and it releases the pawn when the controller is disposed.
 */
namespace Veldetor.Engine
{
	public class Controller : Actor
	{
		public Controller()
		{
			m_bStatic = false;
			m_Pawn = null;
		}

		public Pawn Pawn
		{
			get { return m_Pawn; }
		}
		protected Pawn m_Pawn;

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				Unposses();
			}
			
			base.Dispose(disposing);
		}

		public virtual void Posses(Pawn P)
		{
			// un-possess current pawn
			if (m_Pawn != null)
			{
				Unposses();
			}
			
			m_Pawn = P;
			if (m_Pawn != null)
			{
				m_Pawn.PossesedBy(this);
			}
		}

		public void Unposses()
		{
			if (m_Pawn != null)
			{
				m_Pawn.Unpossesed();
				m_Pawn = null;
			}
		}
	}
}
