/// <summary>
/// Single setter for a boolean state, with no getter in this contract.
/// </summary>
internal interface IToggle
{
	void SetState(bool state);
}
