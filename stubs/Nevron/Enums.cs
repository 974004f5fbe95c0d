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
		None,
		Default,
		Bump,
		Etched,
		Flat,
		Flat1,
		Line,
		Office2007,
		Raised,
		Raised1,
		RaisedInner,
		Single,
		Sunken,
	}

	public enum Direction
	{
		None,
		Down,
		East,
		Left,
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
		Normal,
		CenterAlign,
		FillAndClipKeepingAspect,
		SizeCustom,
	}

	public enum ImageTextRelation
	{
		None,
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
		Normal,
		Checked,
		HighlightDrop,
		HighlightSelect,
		Highlighted,
		Hot,
		Hovered,
		MouseOver,
		Over,
		Pressed,
		Selected,
	}

	public enum ItemStyle
	{
		Default,
		Button,
		CheckBox,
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

	public enum PopupPlacement
	{
		RightBottom,
		ScreenCenter,
	}

	public enum PopupRounding
	{
		None,
		Bottom,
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
		Normal,
		Downward,
		Horizontal,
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
		None,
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

	public enum CheckStyle
	{
		CheckBox,
	}

	public enum ColorScheme
	{
		Normal,
		Black,
		Blue,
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
		Normal,
		Hot,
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
		Normal,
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
		None,
		Color1,
		ColorFill,
		CustomPaint,
		Flat,
		Global,
		Gradient,
		GradientRadial,
		Horizontal,
		LinearGradient,
		OfficeBackground,
		PlainColor,
		SimpleFilling,
		SimpleGradient,
		Solid,
		SolidColor,
		SolidFill,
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
		Normal,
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
		None,
		ExactlyOneItemSelected,
		MultiExtended,
		MultiSimple,
		Multiple,
		MultipleControl,
		MultipleExtended,
		MultipleFlat,
		MultipleSelectionToggle,
		NoSelection,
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
		Default,
		Alternate,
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
		Normal,
		Default,
		Active,
		Hot,
		Hover,
		Interactive,
		MouseOver,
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
		Tristate = 1, // 0 is the plain style, where a tick stays on its node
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

	public enum NVisibility
	{
		Collapsed,
	}

	public enum OptionButtonMode
	{
		None,
		Normal,
		Menu,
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
		Cancel,
		OK,
		Apply,
		Ok = OK,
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
		None,
		All,
		Circle,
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
		None,
		ByContent,
		Center,
		Compress,
		FitContents,
		Fixed,
		Scroll,
		ScrollControls,
		Shrink,
	}

	[Flags]
	public enum TaskDialogButtons
	{
		None = 0,
		OK = 1,
		Yes = 2,
		No = 4,
		Cancel = 8,
		Retry = 16,
		Close = 32,
	}

	public enum TaskDialogDisplayPosition
	{
		ScreenCenter,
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

	public enum TreeListColumnPinMode
	{
		Pinned,
	}

	public enum TreeListGridLineHStyle
	{
		None,
		Default,
		Dotted,
	}

	public enum TreeListGridLineVStyle
	{
		None,
		Column,
		Solid,
	}

	public enum TreeListSortMode
	{
		Ascending,
		Descending,
	}

	public enum TreeViewAdornerVisibility
	{
		None,
		Never,
	}
}
