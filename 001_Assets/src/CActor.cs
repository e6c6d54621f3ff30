using UnityEngine;

/*
* CActor is the character control module in Clans of Xortor.
* It includes:
* - Location
* - Destination
* - Body/weapon shape
* - Texture
* - Conversation
*/
public class CActor
{
	// Some variables are protected.
	protected string clanName;
	protected int clanLevel;
	
	// Actor Types	
    private ACTOR_TYPE actorType;
	private System.Random rand = new System.Random();
	
	// Conversation id
	public int m_conversation_id; 

	// Name of the type	
	public string m_displayName;
	// This reflects the AI_STATE of the unit
	public AI_STATE AIstate;

    public CMD5_ModelController entity;
	
	// Cast as public for easy access
	public int opinion;
	
    public enum AI_STATE
    {
        AI_STATE_IDLE,
        AI_STATE_MOVE,
        AI_STATE_TALK,
    };
	/// <summary>
	/// Default Constructor
	/// </summary>
    public CActor()
	{
		m_displayName = null;
		m_conversation_id = -1;
		AIstate = AI_STATE.AI_STATE_IDLE;
		entity = null;
		clanName = null;
		clanLevel = 0;
	}
	
	/// <summary>
	/// Constructor with just a name
	/// </summary>
	public CActor(string m_name)
	{
		m_displayName = m_name;
		m_conversation_id = -1;
		AIstate = AI_STATE.AI_STATE_IDLE;
		entity = null;
		clanName = null;
		clanLevel = 0;
	}
	
	/// <summary>
	/// Constructor with name and dialog
	/// </summary>
	public CActor(string name, int conversation_id)
	{
		m_displayName = name;
		m_conversation_id = conversation_id;
		clanName = null;
		clanLevel = 0;
		AIstate = AI_STATE.AI_STATE_IDLE;
		entity = null;
	}
	
	// Actor Type Operations
	
	/// <summary>
	/// Gets the actor's type as based off of the actor's opinion
	/// </summary>
	public ACTOR_TYPE getType()
	{
		// An opinion above 50 counts as human. An opinion of exactly 50 counts as a mob.
		if (opinion > 50){return ACTOR_TYPE.ACTOR_TYPE_HUMAN;}
		return ACTOR_TYPE.ACTOR_TYPE_MOB;
	}

	// Opinion operations

	/// <summary>
	/// Gets the actor's opinion of the player
	/// </summary>
	public int GetOpinion()
	{
		return (opinion);
	}

	// Name operations
	
	/// <summary>
	/// Return the actors name.
	/// </summary>
	public string getName()
	{
	        return m_displayName;
	}
	
	/// <summary>
	/// Return 0 - Hostile, 1 - Regular, 2 - Friendly
	/// </summary>
	public int OpinionCheck()
	{
		// The bands are: below 33 gives 0, 33 to 65 gives 1, and 66 or more gives 2. For example,
		// 65 gives 1 and 66 gives 2.
		if (opinion < 33){return 0;}
		else if (opinion >= 33 && opinion < 66){return 1;}
		else {return 2;}
	}
	
	// Physical move - send to destination
	public void Move()
	{
	}
	
	// Physical move
	public void Move(float m_x, float m_y, float m_z)
	{
	}
	
	public void SetDestination(float m_x, float m_z)
	{
		// This requires SetEntity to have been called first, because entity is null after every
		// constructor. Only x and z are set, and y is left unchanged.
		entity.m_destinationpos.x = m_x;
		entity.m_destinationpos.z = m_z;
	}
	
	// Store a positional change in the global Map as a series of deltas
	public void ShiftPosition(float m_x, float m_y, float m_z)
	{
		// The values are added to the current position, unlike SetPosition, which overwrites it.
		// This needs a non-null entity.
		entity.m_pos.x += m_x;
		entity.m_pos.y += m_y;
		entity.m_pos.z += m_z;
	}
	
	public void SetPosition(float m_x, float m_y, float m_z)
	{
        entity.m_pos.x = m_x;
        entity.m_pos.y = m_y;
        entity.m_pos.z = m_z;
    }
	
	// Change opinion
	public void ShiftOpinion(int m_shift)
	{
		// No clamping is done, so opinion can leave the 0 to 100 range that OpinionCheck and
		// getType assume.
		opinion += m_shift;
	}
	
	public void SetOpinion(int m_set)
	{
		opinion = m_set;
	}
	
	public void SetEntity(CMD5_ModelController m_entity)
	{
		entity = m_entity;
	}
	
	// Change the AI state
	public void ChangeAIState(AI_STATE in_state)
	{
		AIstate = in_state;
		
		// Update the AI State
		Move();
	}

    public string GetClanName() { return clanName; }
    public int GetClanLevel() { return clanLevel; }   
}
