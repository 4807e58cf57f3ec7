using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// One test a job of gameManager, through the scene that the host builds, then the rules that the jobs
// rest on. Each test has its own save folder and a fresh scene.
public class jobs
{
    private gameManager gm;
    /// <summary>
    /// Collects every Console.WriteLine from the stubs and the game. Assertions such as "sound
    /// gameStart" or "rewarded ad watched" search this text.
    /// </summary>
    private StringWriter output = new StringWriter();

    /// <summary>
    /// xUnit builds a new instance for every test, so each test gets its own temporary folder and
    /// its own output writer.
    /// </summary>
    public jobs()
    {
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        Console.SetOut(output);
    }

    /// <summary>
    /// Sets timeScale back to 1, since the pause test leaves it frozen mid-countdown. Replaces the
    /// static stub instances so boughtNoAds, showPremPack and the leaderboard best do not carry
    /// over from an earlier load. The single 1/60 s frame at the end lets start-up code run before
    /// any assertion.
    /// </summary>
    private void load()
    {
        SceneManager.LoadScene(0);
        Time.timeScale = 1;
        advert.instance = new advert();
        gameServiceManager.instance = new gameServiceManager();
        gm = GameScene.Build();
        Engine.Run(1 / 60f);
    }

    /// <summary>
    /// Starting gameOver and then advancing time lets a test check the crash at any point. crash(0)
    /// sees only what happens before the coroutine's first wait; crash(1) reaches the revive panel.
    /// </summary>
    private void crash(float seconds)
    {
        gm.StartCoroutine(gm.gameOver());
        Engine.Run(seconds);
    }

    private static string text(Transform t) => t.GetComponent<TextMeshProUGUI>().text;

    /// <summary>
    /// Returns count consecutive car ids starting at 2. For example, cars(57) is 2..58, which every
    /// test treats as the full pool of buyable cars.
    /// </summary>
    private static List<int> cars(int count) => Enumerable.Range(2, count).ToList();

    [Fact]
    public void sessionStartShowsSavedStateAndSlidesTheBoxInOnce()
    {
        ES2.Save(250, "coin");
        ES2.Save(40, "highScore");
        load();
        Assert.Equal(new[] { "250", "40" }, new[] { gm.coinLabel[0].text, gm.highScoreLabel.text });
        // With no equipped car saved, the skin at sibling index 1 is the one in use.
        Assert.Equal(1, gm.activePlayerSkin.GetSiblingIndex());
        Assert.Equal(cars(57).Except(gm.adUnlockableCars), gm.buyableLockedCars);
        Assert.True(gm.activePlayerSkin.gameObject.activeSelf && gm.player.transform.GetChild(1).gameObject.activeSelf);
        Assert.True(gm.premiumGOBtn.activeSelf && gm.shopIndicator.activeSelf && gm.mysteryBoxPanel.activeSelf);
        Assert.True(ES2.Exists("mysteryBox"));
        // The box starts off screen at x -10. Engine.Run(1.5f) lets it slide to (0, 2).
        Assert.Equal(-10, gm.mysteryBox.transform.position.x);
        Engine.Run(1.5f);
        Assert.Equal(new[] { 0f, 2f }, new[] { gm.mysteryBox.transform.position.x, gm.mysteryBox.transform.position.y });
        // A second load with the "mysteryBox" key already saved puts the box at x 0 at once, so
        // the slide-in happens only on the first session.
        load();
        Assert.Equal(0, gm.mysteryBox.transform.position.x);
    }

    [Fact]
    public void startingARoundWithAPremiumCarUsesTheFourPointMeter()
    {
        ES2.Save(65, "equippedCar");
        load();
        gm.startGame();
        Assert.True(gm.gameStarted && gm.GetComponent<spawner>().enabled && gm.premiumHpMeter.gameObject.activeSelf);
        Assert.Equal(new[] { 0f, 0.08f }, bgmusic.instance.GetComponents<AudioSource>().Skip(1).Select(a => a.volume));
        Assert.Equal(4, gm.playerMovementScript.health);
        Assert.Same(gm.premiumHpMeter, gm.playerMovementScript.hpMeter);
        Assert.Contains("sound gameStart", output.ToString());
    }

    [Fact]
    public void timeScoresOnlyDuringARound()
    {
        load();
        Engine.Run(2);
        Assert.Equal(0, gm.score);
        gm.startGame();
        Engine.Run(3);
        Assert.Equal(3, gm.score);
        // The three seconds of time scoring are also kept under challenge key tag 6. No "+" popup
        // is spawned for them.
        Assert.Equal(3, ES2.Load<int>("challenges?tag=6"));
        Assert.Equal(0, gm.scoreFxSpawnLoc.childCount);
    }

    [Fact]
    public void aBonusScoresAtOnceSavesTheBestAndCountsTheLabelUp()
    {
        load();
        gm.startGame();
        gm.StartCoroutine(gm.addScore(10));
        // The checks run before any Engine.Run, so addScore must update score, high score and the
        // save before its first yield.
        Assert.Equal(new[] { 10, 10, 10 }, new[] { gm.score, gm.highScore, ES2.Load<int>("highScore") });
        Assert.Equal("10", gm.highScoreLabel.text);
        Assert.Equal("+ 10", text(gm.scoreFxSpawnLoc.GetChild(0).GetChild(0)));
        Engine.Run(0.1f);
        // Halfway through the count-up the label shows 6 of the 10, and 0.1 s later it reaches 10.
        // The stub's "leaderboard best" line shows that the score was reported.
        Assert.Equal("6", gm.gameScoreLabel.text);
        Engine.Run(0.1f);
        Assert.Equal("10", gm.gameScoreLabel.text);
        Assert.Contains("leaderboard best: 10", output.ToString());
    }

    [Fact]
    public void feverBonusesGrowByFourUntilTheFeverEnds()
    {
        load();
        gm.startGame();
        for (int i = 0; i < 3; i++)
        {
            gm.giveFeverBonus();
        }

        // Three bonuses adding up to 24 fits 4 + 8 + 12, with the label showing X3.
        Assert.Equal(24, gm.score);
        TextMeshProUGUI multiplier = gm.feverLabel.transform.GetChild(0).GetComponent<TextMeshProUGUI>();
        Assert.Equal("X3", multiplier.text);
        Engine.Run(0.5f);
        Assert.Equal(new[] { 1f, 1f }, new[] { gm.feverLabel.color.a, multiplier.color.a });
        gm.feverScript.toggleFever(false);
        Engine.Run(0.5f);
        Assert.Equal(0, gm.feverMultiplier);
        Assert.Equal(new[] { 0f, 0f }, new[] { gm.feverLabel.color.a, multiplier.color.a });
    }

    [Fact]
    public void theControlTutorialHidesOnTheFirstTapOfARound()
    {
        load();
        // A tap before startGame leaves the tutorial up. Only the first tap inside a round hides
        // it.
        Engine.Tap();
        Engine.Run(1 / 60f);
        Assert.True(gm.controlTut.activeSelf);
        gm.startGame();
        Engine.Tap();
        Engine.Run(1 / 60f);
        Assert.False(gm.controlTut.activeSelf);
    }

    [Fact]
    public void pausingARoundFreezesItUntilTheCountdownEnds()
    {
        load();
        // Pausing outside a round shows no resume panel. The same message during a round does, and
        // no score accrues while paused.
        gm.SendMessage("OnApplicationPause", true);
        Assert.False(gm.resumePanel.activeSelf);
        gm.startGame();
        gm.SendMessage("OnApplicationPause", true);
        Assert.True(gm.resumePanel.activeSelf);
        Engine.Run(2);
        Assert.Equal(0, gm.score);
        // Resuming starts a countdown. After 1 s the label reads 1 and timeScale is still 0; 0.6 s
        // later time runs again and the panel hides.
        gm.SendMessage("OnApplicationPause", false);
        Engine.Run(1);
        Assert.Equal(new[] { "1", "0" }, new[] { gm.resumeLabel.text, Time.timeScale.ToString() });
        Engine.Run(0.6f);
        Assert.Equal(1, Time.timeScale);
        Assert.False(gm.resumePanel.activeSelf);
    }

    [Fact]
    public void aCrashOffersOneReviveThenEndsTheGame()
    {
        load();
        gm.startGame();
        // Scoring 5 during the round makes the game-over a new best, hence the "sound highscore"
        // check.
        gm.StartCoroutine(gm.addScore(5));
        gm.feverScript.isFever = true;
        crash(0);
        Assert.False(gm.gameStarted || gm.player.activeSelf || gm.joyStickScript.enabled || gm.joystickController[0].activeSelf);
        Assert.False(gm.feverScript.isFever);
        Assert.True(gm.gameoverGift.activeSelf);
        Assert.Equal(new[] { 0.08f, 0f }, bgmusic.instance.GetComponents<AudioSource>().Skip(1).Select(a => a.volume));
        Engine.Run(1);
        Assert.False(gm.gamePanel.activeSelf);
        Assert.True(gm.revivePanel.activeSelf);
        Engine.Run(2);
        // The revive bar is partly drained 3 s after the crash. At 5.1 s the game-over panel has
        // replaced the revive panel, and an interstitial was requested.
        Assert.InRange(gm.reviveBar.fillAmount, 0.1f, 0.9f);
        Engine.Run(2.1f);
        Assert.True(gm.gameoverPanel.activeSelf);
        Assert.Contains("an interstitial ad would show", output.ToString());
        Assert.Contains("sound highscore", output.ToString());
        // After one revive has been used, a second crash skips the revive panel and goes straight
        // to game over.
        gm.revive();
        crash(1);
        Assert.False(gm.revivePanel.activeSelf);
        Assert.True(gm.gameoverPanel.activeSelf);
    }

    [Fact]
    public void aRevivePutsThePlayerBackInvincibleForThreeSeconds()
    {
        load();
        gm.startGame();
        crash(1);
        // Turns this child on and sets health and the fever multiplier to odd values, so the
        // assertions show that the revive resets each of them: health 3, multiplier 0, child
        // hidden.
        gm.player.transform.GetChild(2).GetChild(0).gameObject.SetActive(true);
        gm.playerMovementScript.health = 0;
        gm.feverMultiplier = 3;
        gm.showRewardedAdForRevive();
        Assert.True(gm.gameStarted && gm.player.activeSelf && gm.gamePanel.activeSelf && gm.joyStickScript.enabled);
        Assert.False(gm.revivePanel.activeSelf || gm.player.transform.GetChild(2).GetChild(0).gameObject.activeSelf);
        Assert.Equal(new[] { 3, 0 }, new[] { gm.playerMovementScript.health, gm.feverMultiplier });
        Assert.True(gm.playerMovementScript.invincible);
        // The material is taken before time runs. Its _Alpha is above 0 while the player is
        // invincible and back at 0 after 4 s.
        Material body = gm.activePlayerSkin.GetComponent<MeshRenderer>().material;
        Engine.Run(0.1f);
        Assert.True(body.GetFloat("_Alpha") > 0);
        Engine.Run(4);
        Assert.False(gm.playerMovementScript.invincible || gm.gameoverPanel.activeSelf);
        Assert.Equal(0, body.GetFloat("_Alpha"));
    }

    [Fact]
    public void decliningTheReviveShowsTheGameOverPanel()
    {
        load();
        gm.startGame();
        crash(1);
        // With boughtNoAds set, closing the revive goes to game over without printing the
        // interstitial line.
        advert.instance.boughtNoAds = true;
        gm.closeRevive();
        Assert.True(gm.gameoverPanel.activeSelf);
        Assert.False(gm.revivePanel.activeSelf);
        Assert.DoesNotContain("interstitial", output.ToString());
    }

    [Fact]
    public void coinsAreSavedAtOnceAndPopUpAtTheLastActiveSpawnPoint()
    {
        ES2.Save(250, "coin");
        load();
        gm.StartCoroutine(gm.addCoin(50));
        // Read before any Engine.Run: 250 + 50 = 300 is saved at once. The popup and the coin
        // label follow within 1.1 s.
        Assert.Equal(300, ES2.Load<int>("coin"));
        Engine.Run(1.1f);
        Assert.Equal("+ 50", text(gm.coinUIFxSpawnLoc[0].GetChild(0).GetChild(0)));
        Assert.Equal("300", gm.coinLabel[1].text);
        Assert.Equal(50, ES2.Load<int>("challenges?tag=7"));
        // With the game-over panel active, the subCoin popup goes to spawn point 1 instead of 0.
        // The saved total drops to 300 - 120 = 180, and the shop indicator is hidden.
        gm.gameoverPanel.SetActive(true);
        gm.StartCoroutine(gm.subCoin(120));
        Assert.Equal(180, ES2.Load<int>("coin"));
        Assert.False(gm.shopIndicator.activeSelf);
        Assert.Equal(1, gm.coinUIFxSpawnLoc[1].childCount);
    }

    [Fact]
    public void aRewardedAdGivesCoins()
    {
        load();
        gm.gameoverGift.SetActive(true);
        // The stub's coin branch sends giftCoins with coinReward and hides the container. Starting
        // from 0 coins, the total therefore equals coinReward.
        gm.showRewardedAdForCoins(gm.gameoverGift);
        Assert.Equal(advert.coinReward, gm.coin);
        Assert.False(gm.gameoverGift.activeSelf);
        Assert.Contains("sound reward", output.ToString());
    }

    [Fact]
    public void theMysteryBoxEquipsANewCarFromThePool()
    {
        ES2.Save(250, "coin");
        load();
        gm.openMysteryBox();
        // Opening costs 200: 250 - 200 = 50. After 1.1 s the drawn car is saved as equipped and is
        // the only entry in the purchase list.
        Assert.Equal(50, gm.coin);
        Engine.Run(1.1f);
        int car = ES2.Load<int>("equippedCar");
        Assert.Equal(new List<int> { car }, ES2.LoadList<int>("purchase?tag=cars"));
        Assert.Contains(car, cars(57).Except(gm.adUnlockableCars));
        Assert.Equal(car, gm.activePlayerSkin.GetSiblingIndex());
        Assert.True(gm.activePlayerSkin.gameObject.activeSelf && gm.mysteryCarBody.transform.GetChild(car).gameObject.activeSelf);
        gm.closeMysteryBox();
        Assert.False(gm.mysteryBoxPanel.activeSelf || gm.mysteryCarBody.transform.GetChild(car).gameObject.activeSelf);
    }

    [Fact]
    public void aScreenshotIsTakenAndShared()
    {
        load();
        gm.TakeScreenShot();
        Assert.NotNull(gm.shareBtnImage.sprite);
        Assert.False(gm.shareCanvas.activeSelf);
        Assert.Equal(Vector3.zero, gm._cam.localPosition);
        gm.share();
        Assert.Contains("shared score 0 with a 1024x1024 picture", output.ToString());
    }

    [Fact]
    public void theLeaderboardAndLinksOpen()
    {
        load();
        gm.showLeadersboard();
        gm.publisher();
        gm.rateUs();
        Assert.Contains("leaderboard shown", output.ToString());
        Assert.Contains("open http://lorvorix.com/", output.ToString());
        Assert.Contains("open https://play.google.com/", output.ToString());
    }

    [Fact]
    public void restartingReloadsTheSceneWithTheSavedState()
    {
        ES2.Save(70, "coin");
        load();
        gm.startGame();
        gm.StartCoroutine(gm.addScore(5));
        crash(1.1f);
        int loaded = -1;
        // Records which scene restartGame loads. The handler is removed right after, so the later
        // load call does not overwrite the value.
        Action<Scene> seen = s => loaded = s.buildIndex;
        SceneManager.sceneLoaded += seen;
        gm.restartGame();
        SceneManager.sceneLoaded -= seen;
        Assert.Equal(0, loaded);
        load();
        // Reloading resets the score and the revive flag but keeps the saved high score of 5 and
        // the 70 coins.
        Assert.Equal(new[] { 0, 5, 70 }, new[] { gm.score, gm.highScore, gm.coin });
        Assert.False(gm.revived);
    }

    [Fact]
    public void thePremiumPackOpensTheShopScene()
    {
        load();
        gm.goToPremPack();
        Assert.Equal(1, SceneManager.GetActiveScene().buildIndex);
        Assert.True(advert.instance.showPremPack);
    }

    [Theory]
    [InlineData(199, 0)]
    [InlineData(200, 57)]
    public void theBoxIsNotOfferedBelowTwoHundredCoinsOrWithNoCarLeft(int coins, int owned)
    {
        ES2.Save(coins, "coin");
        ES2.Save(cars(owned), "purchase?tag=cars");
        load();
        Assert.False(gm.mysteryBoxPanel.activeSelf);
    }

    [Fact]
    public void theBoxIsOfferedAtTwoHundredCoinsAndDrawsOnlyAnUnownedCar()
    {
        ES2.Save(200, "coin");
        // Owning cars(56), which is 2..57, leaves 58 as the only car the box can give.
        ES2.Save(cars(56), "purchase?tag=cars");
        load();
        Assert.True(gm.mysteryBoxPanel.activeSelf);
        gm.openMysteryBox();
        Engine.Run(1.1f);
        Assert.Equal(58, ES2.Load<int>("equippedCar"));
    }

    [Fact]
    public void equippedZeroPicksAnOwnedCarAndCar22HidesTheSecondChild()
    {
        // A saved equippedCar of 0 falls back to the other owned car, 22. Car 22 also hides the
        // player's second child.
        ES2.Save(0, "equippedCar");
        ES2.Save(new List<int> { 0, 22 }, "purchase?tag=cars");
        load();
        Assert.Equal(22, gm.activePlayerSkin.GetSiblingIndex());
        Assert.False(gm.player.transform.GetChild(1).gameObject.activeSelf);
    }

    [Fact]
    public void noAdsPremiumRevivesWithoutAnAd()
    {
        // With noadsPrem saved, the revive goes through without the stub ever printing "rewarded
        // ad".
        ES2.Save(1, "noadsPrem");
        load();
        gm.startGame();
        crash(1);
        gm.showRewardedAdForRevive();
        Assert.True(gm.gameStarted);
        Assert.DoesNotContain("rewarded ad", output.ToString());
    }

    [Fact]
    public void aPremiumCarRevivesWithFourHealthAndCar69FlashesBothParts()
    {
        // Car 69 gets 4 health on revive, as car 65 does at round start. Both of its first two
        // child renderers flash during invincibility.
        ES2.Save(69, "equippedCar");
        load();
        gm.startGame();
        crash(1);
        gm.revive();
        Engine.Run(0.1f);
        Assert.Equal(4, gm.playerMovementScript.health);
        Assert.All(new[] { 0, 1 }, i => Assert.True(gm.activePlayerSkin.GetChild(i).GetComponent<MeshRenderer>().material.GetFloat("_Alpha") > 0));
    }
}
