/// <summary>
/// What an Entry's value refers to, as Entry works it out from its key or column; const_0 is not
/// yet resolved. The values are only compared and switched on inside Entry.
/// </summary>
public enum ValueKind
{
	const_0,
	const_1,
	const_2,
	const_3,
	const_4,
	const_5,
	const_6,
	const_7,
	const_8,
	const_9,
	const_10,
	const_11,
	const_12,
	const_13,
	const_14,
	const_15,
	const_16,
	const_17,
	const_18,
	const_19,
	const_20,
	const_21,
	const_22
}
