// Plain stand-ins of the ad service (advert), the leaderboard and native share (gameServiceManager), the
// phone's haptics (iOSHapticController) and the joystick package's controller: ads count as watched at
// once, no-ads is never bought here, and the rest prints what the service would do.
using System;
using UnityEngine;

public class advert
{
    public const int coinReward = 50;

    public static advert instance = new advert();

    public MonoBehaviour gameManagerScript;

    public bool boughtNoAds, showPremPack;

    public void showRewardedAd(string placement, GameObject container)
    {
        Console.WriteLine("rewarded ad watched: " + placement);
        if (placement == "revive")
        {
            gameManagerScript.SendMessage("revive");
        }
        else if (placement == "coin")
        {
            gameManagerScript.SendMessage("giftCoins", coinReward);
            container.SetActive(false);
        }
    }

    public void checkIfWeCanShowAd()
    {
        Console.WriteLine("an interstitial ad would show");
    }
}

public class gameServiceManager
{
    public static gameServiceManager instance = new gameServiceManager();

    private int bestReported;

    public void reportScore(int score)
    {
        bestReported = Math.Max(bestReported, score);
        Console.WriteLine("leaderboard best: " + bestReported);
    }

    public void ShowLeaderboard()
    {
        Console.WriteLine("leaderboard shown, best " + bestReported);
    }

    public void share(Texture2D picture, int score)
    {
        Console.WriteLine("shared score " + score + " with a " + picture.width + "x" + picture.height + " picture");
    }
}

public class iOSHapticController
{
    public static iOSHapticController instance = new iOSHapticController();

    public void TriggerImpactLight()
    {
        Console.WriteLine("haptic light");
    }

    public void TriggerImpactMedium()
    {
        Console.WriteLine("haptic medium");
    }
}

public class SingleJoystickPlayerController : MonoBehaviour
{
}
