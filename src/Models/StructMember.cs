namespace Messenger.Models
{
	/// <summary>
	/// Pairs a member with a joined member; Order is the sort key, and callers rank a parent before
	/// its child in ascending order.
	/// </summary>
	public class StructMember
	{
		#region properties
		/// <summary>
		/// Defaults to 0 until set, so unsorted entries sort first.
		/// </summary>
		private int _order;
		private Member _parent;
		private Member _child;

		/// <summary>
		/// stuctMember를 정렬한다 
		/// <para>parent : member, child : joindmember 인 경우 순서를 정렬한다. parent >> child 순서,오름차순</para>
		/// </summary>
        public int Order
        {
            get { return _order; }
            set { _order = value; }
        }

		/// <summary>
		/// member 객체  
		/// </summary>
		public Member Parent
		{
			get{ return _parent;}
			set{ _parent = value;}
		}

		/// <summary>
		/// joinedmember 객체 
		/// </summary>
		public Member Child
		{
			get{ return _child;}
			set{ _child = value;}
		}
		#endregion

	}

}
