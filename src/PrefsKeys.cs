/*
 * PlayerPrefs keys shared by the robot lists and the quiz.
 */
public static class PrefsKeys
{
    /// <summary>
    /// These are const strings joined at compile time. grade and activeGrade are the same keys that
    /// LogOut deletes.
    /// </summary>
    public static class Keys
    {
        public const string grade = GameUtility.PlayerPrefKeyGlobal + "grade";
        public const string activeGrade = GameUtility.PlayerPrefKeyGlobal + "activeGrade";
        public const string missionType = GameUtility.PlayerPrefKeyGlobal + "missionType";
        public const string quizType = GameUtility.PlayerPrefKeyQuiz + "quiz_type";
        public const string isRandom = GameUtility.PlayerPrefKeyQuiz + "isRandom";
    }
}
