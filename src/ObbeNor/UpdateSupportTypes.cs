/*
 * Shared enums and a delegate. MessageEnum is a flags set that classifies messages, and
 * SetMessageDelegate lets code hand a message type and its text to a handler. The other two enums
 * list device kinds, each member carrying display text in a Description attribute.
 */
using System;
using System.ComponentModel;
namespace ObbeNor
{
	/// <summary>
	/// The message types
	/// </summary>
	[Flags()]
	public enum MessageEnum
	{
		MessageOnly = 1,
		DetailOnly = 2,
		ErrorOnly = 4,
	
		/// <summary>
		/// The combinations reuse the bits: Message is 3 (MessageOnly plus DetailOnly), and Error
		/// is 7 (all three). Detail has the same value as DetailOnly, so ToString on 2 may print
		/// either name. Testing for DetailOnly matches Message, Error and Detail.
		/// </summary>
		Message = 3,
		Error = 7,
		Detail = 2,
	}

	/// <summary>
	/// Delegates - for invoking functions in form
	/// </summary>
	public delegate void SetMessageDelegate(MessageEnum type, string message);
	
	/// <summary>
	/// Manikin names for simpad over serial
	/// </summary>
	public enum SimPadManikinType
	{
		/// <summary>
		/// The values are explicit and sparse, so a number outside the listed values casts to an
		/// unnamed value. NOT_DEFINED is 255, the largest value a single byte holds.
		/// </summary>
		[Description("ALS Simulator")]
		ALS_SIM = 1,
		[Description("MegaCode Kelly Basic")]
		MCK_BASIC = 2,
		[Description("Sounds Trainer")]
		SOUNDS_TRAINER = 3,
		[Description("MegaCode Kelly Adv.")]
		MCK_ADULT_MALE = 4,
		[Description("Nursing Anne")]
		MCK_ADULT_FEMALE = 5,
		[Description("MegaCode Kid")]
		MCK_CHILD = 6,
		[Description("BP Trainer")]
		BP_TRAINER = 7,
		[Description("Nursing Baby")]
		MCK_INFANT = 8,
		[Description("ECG Trainer")]
		ECG_TRAINER = 9,
		[Description("Resusci Anne Simulator")]
		RA_SIM = 20,
		[Description("SimJunior")]
		SIM_JUNIOR = 21,
		[Description("SimMom")]
		SIM_MOM = 22,
		[Description("Resusci Anne Advanced Skilltrainer")]
		ADV_SKILLTRAINER = 23,
		[Description("SimNewB Classic")]
		SIM_NEW_B = 30,
		[Description("SimNewB Classic")]
		SIM_NEW_B_ADV = 31,
		[Description("SimMan ALS")]
		SIMMAN_ALS = 32,
		[Description("Resusci Anne Plus")]
		RESUSCI_ANNE_PLUS = 40,
		[Description("Resusci Baby")]
		RESUSCI_BABY = 41,
		[Description("Resusci Anne Plus CPR-D")]
		RESUSCI_ANNE_PLUS_CPR_D = 42,
		[Description("Resusci Junior")]
		RESUSCI_JUNIOR = 43,
		[Description("Premature Anne")]
		PREMATURE_ANNE = 50,
		[Description("SimBaby")]
		SIMBABY2 = 100,
		[Description("SimNewB")]
		SIMNEWB2 = 101,
		[Description("Nursing Anne Simulator")]
		P77 = 150,
		[Description("MamaAnne")]
		MAMA_ANNE = 160,
		[Description("Unknown Manikin")]
		NOT_DEFINED = 255,
	}

	/// <summary>
	/// Types of supported families
	/// </summary>
	public enum ManikinFamilyType
	{
		/// <summary>
		/// No values are given, so the members number 0 to 5 in declaration order, and reordering
		/// them changes their values.
		/// </summary>
		[Description("SimMan 3G/Essential/Bleeding")]
		SimMan3GFamily,

		[Description("SimNewB Classic/ALS/SimJunior")]
		VitalSim,

		[Description("SimPad over USB")]
		SimPadUSB,

		[Description("SimPad")]
		SimPad,

		[Description("Simulator Link Box")]
		LinkBox,
		
		[Description("Simulator CPU")]
		CPUModule,
	}
}
