/// <summary>
/// Passes NGUI input events on its GameObject to an IIconProcessor and passes that GameObject
/// along, so one processor can serve many icons. Every handler does nothing until setProcessor
/// supplies a processor. Drags arrive two ways: through the OnDrag message, and through a
/// UIEventListener delegate that also carries the drag delta.
/// </summary>
public class IconHandler : UnityEngine.MonoBehaviour
{
    internal IIconProcessor m_IconProcessor;

	/*-------------------------------------------------------------------
    | PUBLIC METHODS
    --------------------------------------------------------------------*/
    public IconHandler()
    {
    }

    /*-------------------------------------------------------------------
    | ENGINE METHODS
    --------------------------------------------------------------------*/
    private void Start()
    {
    }

    internal void setProcessor(IIconProcessor processor)
    {
        this.m_IconProcessor = processor;

        // The delegate is added only when onDrag is empty, so calling setProcessor again adds no
        // duplicate. If another handler is already registered, though, Dragging is never hooked
        // up.
        if (UIEventListener.Get(this.gameObject).onDrag == null)
        {
            UIEventListener.Get(this.gameObject).onDrag += Dragging;
        }
    }

    private void Update()
    {
    }

    private void OnPress(bool up)
    {
        if (this.m_IconProcessor != null)
        {
            // True routes to IconPressed and false to IconUp.
            if (up == true)
            {
                this.m_IconProcessor.IconPressed(this.gameObject);
            }
            else
            {
                this.m_IconProcessor.IconUp(this.gameObject);
            }
        }
    }


    private void OnDrag()
    {
        if (this.m_IconProcessor != null)
        {
            this.m_IconProcessor.IconDragged(this.gameObject);
        }
    }

    private void Dragging(UnityEngine.GameObject g, UnityEngine.Vector2 dragAmount)
    {
        if (this.m_IconProcessor != null)
        {
            this.m_IconProcessor.IconDragged(this.gameObject, dragAmount);
        }
    }


    private void OnMouseUp()
    {
    }
    private void OnClick()
    {
        //The mouse has been let go (the virtual button has been lifted)
        if (this.m_IconProcessor != null)
        {
            this.m_IconProcessor.IconClicked(this.gameObject);
        }
    }
}
