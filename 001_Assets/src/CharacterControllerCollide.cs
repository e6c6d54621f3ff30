using UnityEngine;

public class CharacterControllerCollide : MonoBehaviour
{
    void OnControllerColliderHit(ControllerColliderHit hit)
    {
        Collider c = hit.collider;
        // find if object has a collider attached.
        if ( c.gameObject.GetComponent<BoxCollider>() != null || c.gameObject.GetComponent<CapsuleCollider>() != null )
        {
            // queue up game event.
            GameEvent e = new GameEvent(GameEventType.CharacterCollision, null);
            // This queues an event for every hit frame, so a character that keeps touching a
            // collider queues one each frame.
            GameEventManager.instance.QueueGameEvent(e);
        }
    }
}
