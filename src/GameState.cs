/// <summary>
/// Screen and gameplay states with explicit numbers; after HardGameplay at 13 the values jump to
/// the two VK states at 20 and 21.
/// </summary>
public enum GameState
{
    Undefined = 0,
    MainMenu = 1,                
    StartEndlessGame = 2,        
    EndlessGameplay = 3,
    Pause = 4,
    ResultScreen = 5,
    ShopScreen = 6,
    InfoScreen = 7,
    LevelSelectionScreen = 8,    
    StartChallengeGame = 9,      
    ChallengeGameplay = 10,
    LevelGoalsPreview = 11,
    StartHardGame = 12,          
    HardGameplay = 13,
    
    VKScreen = 20,
    VKFriendsList = 21  
}
