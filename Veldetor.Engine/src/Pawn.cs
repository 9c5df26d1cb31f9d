namespace Veldetor.Engine
{
	/// <summary>
	/// Pawns are Actors which can be controlled by Controllers.
	/// 
	/// Pawns should implement he logic and movement model of a player or NPC.
	/// </summary>
	public class Pawn : Actor
	{
		#region Members

		/// <summary>
		/// This is null whenever no controller possesses the pawn.
		/// </summary>
		protected Controller	m_Controller;

		#endregion

		#region Accessor Methods

		/// <summary>
		/// The controller controlling this pawn.
		/// </summary>
		public Controller Controller
		{
			get { return m_Controller; }
		}

		#endregion

		#region Methods

		/// <summary>
		/// Constructs the pawn.
		/// </summary>
		public Pawn()
		{
			// Pawns are always created as non-static actors.
			base.m_bStatic = false;
		}

		/// <summary>
		/// Events called on the Pawn when a Controller possesses him.
		/// </summary>
		/// <param name="controller">Controlelr possesing this pawn.</param>
		public virtual void PossesedBy( Controller controller )
		{
			// Only the reference is stored here. The controller side is not updated.
			m_Controller = controller;
		}

		/// <summary>
		/// Events called on the Pawn when a Controller unpossesses him.
		/// </summary>
		public virtual void Unpossesed()
		{
			m_Controller = null;
		}

		#endregion
	}
}
