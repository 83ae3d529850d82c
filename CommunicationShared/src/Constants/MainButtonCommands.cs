/*
 * Builds the main-button command strings by joining the BUTTON keyword, a space and a press-type
 * number.
 */
namespace CommunicationShared.Constants
{
    public static class MainButtonCommands
    {
        public static string BUTTON = "BUTTON";
        
        public static int MAIN_BUTTON_SHORT_PRESS = 1;
        public static int MAIN_BUTTON_LONG_PRESS_START = 2;
        public static int MAIN_BUTTON_LONG_PRESS_CONTINUE = 3;
        public static int MAIN_BUTTON_LONG_PRESS_FINISH = 4;
        public static int MAIN_BUTTON_TEST_PRESS = 5;

        /// <summary>
        /// Static fields are initialised in textual order, so BUTTON and the press numbers must
        /// stay above these lines. For example, this one becomes "BUTTON 1".
        /// </summary>
        public static string SET_BUTTON_SHORT_PRESS = BUTTON + " " + MAIN_BUTTON_SHORT_PRESS;
        public static string SET_BUTTON_LONG_PRESS_START = BUTTON + " " + MAIN_BUTTON_LONG_PRESS_START;
        public static string SET_BUTTON_LONG_PRESS_CONTINUE = BUTTON + " " + MAIN_BUTTON_LONG_PRESS_CONTINUE;
        public static string SET_BUTTON_LONG_PRESS_FINISH = BUTTON + " " + MAIN_BUTTON_LONG_PRESS_FINISH;
        public static string SET_BUTTON_TEST_PRESS = BUTTON + " " + MAIN_BUTTON_TEST_PRESS;
    }
}
