/// <summary>
/// The design storm profiles. FormDesignStorm switches on the const_N names, the script classes
/// use the readable names for the same values.
/// </summary>
public enum ProfileKind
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

	/// <summary>A custom distribution.</summary>
	Custom = const_0,

	/// <summary>SCS (NRCS) 24-hour and shorter distributions.</summary>
	Scs = const_1,

	/// <summary>Atmospheric Environment Service regional distributions.</summary>
	Aes = const_2,

	Chicago = const_3,

	/// <summary>Huff quartile distributions.</summary>
	Huff = const_4,

	HurricaneHazel = const_5,

	Timmins = const_6,

	/// <summary>South African SCS distributions.</summary>
	SouthAfricaScs = const_7,

	Calgary = const_8,

	Edmonton = const_9,

	/// <summary>A symmetric storm built from an IDF curve.</summary>
	Symmetric = const_10,

	/// <summary>NOAA TP-30.</summary>
	Noaa = const_11,

	Nrcc = const_12,

	Mse = const_13,

	California = const_14,

	Nevada = const_15,

	FloridaTypeII = const_16
}
