// LeaveButton, ServeButton, SubmitCaseButton and ModifierUIResponseButton write CustomEnum.X with
// only `using PixelCrushers;`, which imports types but not the nested namespace; this alias makes
// the name resolve everywhere.
global using CustomEnum = PixelCrushers.CustomEnum;
