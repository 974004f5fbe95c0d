// Stand-in for the Nevron UI library: the enumerations the program names, with the members it uses.
// Only what the program calls.
using System;

namespace Nevron.UI
{
	[Flags]
	public enum AutoSizeMask
	{
		None = 0,
		Height = 1,
		Width = 2,
	}

	public enum BlendStyle
	{
		Gamma,
		GammaCorrected,
		GradientRegularHighlight,
		LinearSweep,
		Overlay,
	}

	public enum BorderStyle3D
	{
		Bump,
		Default,
		Etched,
		Flat,
		Flat1,
		Line,
		None,
		Office2007,
		Raised,
		Raised1,
		RaisedInner,
		Single,
		Sunken,
	}

	public enum Direction
	{
		Down,
		East,
		Left,
		None,
		Right,
		South,
		Up,
	}

	[Flags]
	public enum FontStyleEx
	{
		Regular = 0,
		Bold = 1,
		Italic = 2,
		Underline = 4,
		Strikeout = 8,
	}

	public enum GripperStyle
	{
		AdornersWithLine,
		Dots,
		Dots2,
		Gripper,
		SmallAdornersWithLine,
		SmallDots,
		SmallDots2,
	}

	public enum ImageSizeMode
	{
		CenterAlign,
		FillAndClipKeepingAspect,
		Normal,
		SizeCustom,
	}

	public enum ImageTextRelation
	{
		Beside,
		ImageAboveText,
		ImageAboveTextCenter,
		ImageAboveTextCentered,
		ImageAfterText,
		ImageBeforeText,
		ImageBelowText,
		ImageIconAndText,
		ImageLeftOfText,
		ImageOnTop,
		ImageOnly,
		ImageToRight,
		None,
		Overlay,
		TextAboveImage,
		TextAfterImage,
		TextBeforeImage,
		TextBellow,
		TextBelowImage,
		TextBeside,
		TextOnBottom,
		TextOnly,
		TextOverImage,
		TextRight,
		TextRightImageLeft,
		TextVertical,
	}

	public enum ItemState
	{
		Checked,
		HighlightDrop,
		HighlightSelect,
		Highlighted,
		Hot,
		Hovered,
		MouseOver,
		Normal,
		Over,
		Pressed,
		Selected,
	}

	public enum ItemStyle
	{
		Button,
		CheckBox,
		Default,
		Image,
		ImageAndText,
		ImageOnly,
		NoCheckBoxProperty,
		Separator,
		TextOnImage,
		TextOnly,
	}

	public enum LayoutOrientation
	{
		LeftToRight,
	}

	public enum NVisibility
	{
		Collapsed,
	}

	public enum PopupPlacement
	{
		RightBottom,
		ScreenCenter,
	}

	public enum PopupRounding
	{
		Bottom,
		None,
		Square,
	}

	[Flags]
	public enum RoundingEdges
	{
		None = 0,
	}

	public enum ScrollVisibility
	{
		Always,
		Auto,
		Hidden,
		Never,
		Visible,
		VisibleIfNeeded,
	}

	public enum TextOrientation
	{
		Downward,
		Horizontal,
		Normal,
		Upward,
	}

	public enum TextRenderMode
	{
		GdiPlusHtmlText,
		HintNatural,
		SingleBitPerPixel,
	}
}

namespace Nevron.UI.WinForm.Controls
{
	public enum BackgroundType
	{
		ColorAndBorder,
		Control,
		ControlBackground,
		Custom,
		Flat,
		FormBackground,
		Gradient,
		GradientSkinnedNormal,
		Image,
		Linear,
		ManualDoubleGradient,
		Metal,
		NoBackground,
		None,
		Office2007,
		Office2010_Backstage_Tabs,
		OfficeOptions,
		Picture,
		SheetMetal,
		Solid,
		Standard,
		Style,
		System,
		SystemGradient,
		Transparent,
	}

	public enum ColorScheme
	{
		Black,
		Blue,
		Normal,
		Office2003,
		SilverBlue,
		Visual2005Professional,
	}

	public enum CommandLayout
	{
		Flat,
		Horizontal,
		PreferMultiRows,
		Ribbon,
		Stack,
		ToolBar,
	}

	public enum CommandState
	{
		Hot,
		Normal,
		Pressed,
		PressedDown,
		Pushed,
		Selected,
	}

	public enum CommandStyle
	{
		Check,
		CheckButton,
		DropDown,
		Format,
		Icon,
		IconAndText,
		Image,
		ImageAndText,
		ImageAndTextRelativeToBar,
		ImageOnly,
		ImageRelativeToBarWithPopupTextUnderImage,
		Label,
		Link,
		MainMenu,
		OptionsBar,
		Radio,
		Standard,
		StandardSmallImageAndText,
		Text,
		TextAndImage,
		TextOnly,
		Tile,
		Toggle,
		ToolBarButton,
		ToolBarCheckButton,
		ToolBarItem,
	}

	public enum DropDownBehavior
	{
		AlwaysDropDown,
		AlwaysShowAll,
		AsSiblingMenu,
		Button,
		Canvas,
		ClickDelay,
		CloseMenu,
		CloseOnSelect,
		CustomMenuWindow,
		DownToRight,
		DropDown,
		ExclusivePopup,
		Execute,
		HandleClick,
		Immediate,
		JustArrow,
		LeftRight,
		MenuProperty,
		Normal,
		Open,
		OpenDropDown,
		OpenOnClick,
		OpenOnMouseClick,
		Popup,
		PopupProperty,
		RightOnly,
		SelectOwnerThenDropDown,
		ShowButtons,
		ShowDropDownWindow,
		ShowLeft,
		Stretched,
		WholeItem,
	}

	public enum ExpanderState
	{
		Collapsed,
		Expanded,
	}

	public enum FillStyle
	{
		Color1,
		ColorFill,
		CustomPaint,
		Flat,
		Global,
		Gradient,
		GradientRadial,
		Horizontal,
		LinearGradient,
		None,
		OfficeBackground,
		PlainColor,
		SimpleFilling,
		SimpleGradient,
		Solid,
		SolidColor,
		SolidFill,
		Value0,
		Value1,
		Value2,
		Value3,
		cs,
	}

	public enum FontDisplayStyle
	{
		FontType,
	}

	public enum GalleryItemSelectionChange
	{
		Deselected,
		Selected,
		SelectionChanged,
	}

	public enum GalleryPanelLayout
	{
		Box,
		Column,
		Flow,
		FlowHorizontal,
		Free,
		Grid,
		GridLayout,
		GridRows,
		HorizontalText,
		ImageAbove,
		List,
		ListText,
		ListView,
		Normal,
		OneColumn,
		OneRow,
		ReuseArea,
		ScrollableRow,
		SingleColumn,
		SingleRow,
		Tile,
		VBox,
		Vertical,
		Vertical1,
		VerticalFlow,
		Vetical,
		Wrap,
		WrapHorizontally,
	}

	public enum GalleryPanelSelectionMode
	{
		ExactlyOneItemSelected,
		MultiExtended,
		MultiSimple,
		Multiple,
		MultipleControl,
		MultipleExtended,
		MultipleFlat,
		MultipleSelectionToggle,
		NoSelection,
		None,
		One,
		OnlyOneWithReselect,
		RadioButton,
		SelectOne,
		SelectOneActivateOneInKeyboardNavPreserveOtherSelections,
		SelectOnlyOne,
		Single,
		SingleSelect,
		SingleSelection,
	}

	public enum GradientStyle
	{
		Horizontal,
		Rectangular,
		TopToBottom,
		Vertical,
	}

	public enum GroupBoxStyle
	{
		Alternate,
		Default,
		Flat,
		List,
		Standard,
		System,
		ThreeD,
		WithoutBorder,
	}

	public enum ImageDrawMode
	{
		Centered,
		ContrastedImageWithCenteredArrow,
		Stretch,
	}

	public enum InteractiveState
	{
		Active,
		Default,
		Hot,
		Hover,
		Interactive,
		MouseOver,
		Normal,
		Pressed,
	}

	public enum ItemCheckState
	{
		AllChecked,
		AllUnchecked,
		Checked,
		Unchecked,
	}

	public enum ItemCheckStyle
	{
		Tristate,
	}

	public enum ItemSelectionMode
	{
		BoundsSelect,
		MultiSimpleExtended,
		NoSelection,
	}

	public enum ItemTextProcessMode
	{
		None,
	}

	[Flags]
	public enum ModifierKeys
	{
		None = 0,
		Control = 1,
	}

	public enum OptionButtonMode
	{
		Menu,
		None,
		Normal,
	}

	public enum PaletteInheritance
	{
		Control,
	}

	public enum PenStyle
	{
	}

	public enum PopupAnimation
	{
		None,
		Slide,
	}

	public enum PopupAnimationDirection
	{
		Left,
	}

	public enum PopupBorderStyle
	{
		Custom,
		FlatHeavy,
		OnePixel,
		Rectangular,
	}

	public enum PopupCloseResult
	{
		Apply,
		Cancel,
		OK,
		Ok,
	}

	public enum PredefinedPopupStyle
	{
		Custom,
		Red,
	}

	public enum ProgressBarStyle
	{
		Continuous,
		Gradient,
	}

	public enum RoundingStyle
	{
		All,
		Circle,
		None,
		Rectangle,
		Straight,
	}

	[Flags]
	public enum ShortcutModifierKeys
	{
		None = 0,
		Control = 1,
	}

	[Flags]
	public enum ShortcutModifiers
	{
		None = 0,
		Control = 1,
	}

	public enum ShowArrowStyle
	{
		Always,
		ArrowOnly,
		Auto,
		DownArrow,
		DropDown,
		ExpandedGroupsOnly,
		ForCommandsWithImage,
		HotTracked,
		LineArrow,
		Menu,
		Never,
		OnHover,
		OneDropDown,
		OnlyWhenIsDropDown,
		RenderArrow,
		Right,
		ShowAlways,
		ShowOnHighlight,
		SingleArrow,
		Small,
		Visible,
		WhenActive,
		WhenChecked,
		WhenDisplayed,
		WhenNeeded,
	}

	public enum SkinResourceType
	{
		EmbeddedResource,
	}

	public enum SortMode
	{
		ASCII,
		AlphaNumeric,
		Alphabetic,
		Alphabetical,
		AscendingString,
		Automatic,
		Both,
		DefaultMode,
		DescendingFloat,
		FileName,
		FormattedNumericValueFromString,
		IntegerValue,
		LexicographicalIgnoreCase,
		Manual,
		Numeric,
		NumericDouble,
		PartialText,
		SortOnClick,
		String,
		StringAsDouble,
		SupportsMultiColumns,
		Text,
		TextNumeric,
		TextNumericWithCulture,
	}

	public enum TabAlign
	{
		Left,
	}

	public enum TabFitMode
	{
		ByContent,
		Center,
		Compress,
		FitContents,
		Fixed,
		None,
		Scroll,
		ScrollControls,
		Shrink,
	}

	public enum TaskDialogButtons
	{
		Cancel,
		None,
		Yes,
	}

	public enum TextBoxInputMode
	{
		Numeric,
		UnsignedInteger,
	}

	public enum TooltipTriggerEvent
	{
		MouseClick,
		MouseDown,
		MouseEnter,
		MouseHover,
		MouseMove,
		MouseUp,
	}

	public enum TreeListGridLineHStyle
	{
		Default,
		Dotted,
		None,
	}

	public enum TreeListGridLineVStyle
	{
		Column,
		None,
		Solid,
	}

	public enum TreeListSortMode
	{
		Ascending,
		Descending,
	}

	public enum TreeViewAdornerVisibility
	{
		Never,
		None,
	}
}
