/// <summary>
/// A form that the game server's replies reach: Net_ST calls Event with the reply's type and its
/// tokens.
/// </summary>
public interface MonoBehaviour_Event
{
	void Event(MSG_TYPE _msg_type, MSG_paser _msg);
}
