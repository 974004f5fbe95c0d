/// <summary>
/// Pairs a TextAlign kind with a long amount; both are set only by the constructor and read through
/// the two getters.
/// </summary>
internal class KindAmount
{
	private TextAlign kind;

	private long amount;

	internal TextAlign GetKind()
	{
		return this.kind;
	}

	private void SetKind(TextAlign value)
	{
		this.kind = value;
	}

	internal long GetAmount()
	{
		return this.amount;
	}

	private void SetAmount(long value)
	{
		this.amount = value;
	}

	internal KindAmount(TextAlign kind, long amount)
	{
		this.SetKind(kind);
		this.SetAmount(amount);
	}
}
