namespace BaseLibS.Util
{
    /// <summary>
    /// The texts of the window.
    /// </summary>
    public static class Loc
    {
        public static string Version => "Version";
        public static string File => "File";
        public static string Tools => "Tools";
        public static string Window => "Window";
        public static string Help => "Help";
        public static string Perseus => "Perseus";
        public static string RenameSession => "Rename session";
        public static string HorizontalVerticalOrientation => "Horizontal/vertical orientation";
        public static string Save => "Save";
        public static string SaveAs => "Save as";
        public static string Exit => "Exit";
        public static string PleaseConfirm => "Please confirm";
        public static string DoYouReallyWantToExitPerseus => "Do you really want to exit Perseus? Save the session first?";

        public static string DoYouReallyWantToDiscardPerseusSessionNewSession =>
            "Do you want to save the current session before starting a new one?";

        public static string DoYouReallyWantToDiscardPerseusSessionLoadSession =>
            "Do you want to save the current session before loading another one?";

        public static string PleaseSelectSomeRows => "Please select some rows.";
    }
}
