/// <summary>
/// Interface for UI_NumBox owners; NumBox_NumberChanged takes the number by ref, so the owner may
/// change it.
/// </summary>
public interface INumBoxOwner
{
	void NumBox_NumberChanged( ref int newNumber, UI_NumBox numBox );
	void NumBox_ConfirmPressed( int finalValue, UI_NumBox numBox );
	void NumBox_CancelPressed( UI_NumBox numBox );
	void NumBox_BoxClosed( UI_NumBox numBox );
}
