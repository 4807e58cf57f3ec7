/*
 * Runs one round of the game, from scene load to game over. Start restores coins, high score and
 * the equipped car from ES2 storage, builds the pool of cars the mystery box can award, and starts
 * a once-per-second tick that feeds addScore. startGame, revive and the gameOver coroutine flip
 * gameStarted, which gates scoring and challenge progress, and swap two background music volumes
 * between menu and play levels. Coin and score changes are saved at once, then coroutines count
 * the labels toward the new value. The mystery box spends 200 coins to award and equip a random
 * unowned car, and restartGame reloads the scene to reset all of this.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class gameManager : MonoBehaviour
{
    /// <summary>
    /// _cam is moved and rendered by TakeScreenShot; activePlayerSkin is the car model currently
    /// shown on the player, and makeInvincible flashes its materials.
    /// </summary>
    public Transform _cam, activePlayerSkin;
    
    private spawner spawnerScript;

    /// <summary>
    /// revived turns true on the first game over, so the revive panel is offered once per scene
    /// load.
    /// </summary>
    public bool gameStarted, revived, telbetorSquare;

    public GameObject player;

    public playerMovement playerMovementScript;

    public SingleJoystickPlayerController joyStickScript;

    public float scoreMultiplier;
    /// <summary>
    /// Current run score; scoreLabel shows it at once while gameScoreLabel counts up to it.
    /// </summary>
    public int score;
    public TextMeshProUGUI[] scoreLabel;
    public TextMeshProUGUI gameScoreLabel;
    public Transform telbetorSquareT, scoreFx, scoreFxSpawnLoc;

    public int highScore;
    public TextMeshProUGUI highScoreLabel;

    public int coin;
    public Transform coinUIFx;
    public Transform[] coinUIFxSpawnLoc;
    public TextMeshProUGUI[] coinLabel;

    /// <summary>
    /// Grows by one per giveFeverBonus and drops to 0 in resetFeverMultiplier; each bonus adds four
    /// times its new value.
    /// </summary>
    public int feverMultiplier;
    public TextMeshProUGUI feverLabel;
    public fever feverScript;

    /// <summary>
    /// Pulse sequence of the latest fever bonus, kept so resetFeverMultiplier can kill it.
    /// </summary>
    private Sequence seq;

    public challengeManager challengeManagerScript;

    public AudioSource _speaker;

    public AudioClip reviveSfx, rewardSfx, gameStartSfx;

    public GameObject gamePanel, revivePanel, gameoverPanel, shopIndicator, gameoverGift, controlTut,
        resumePanel, mysteryBoxPanel, mysteryBox, mysteryCarBody, shareCanvas;

    /// <summary>
    /// Car indices that Start leaves out of buyableLockedCars.
    /// </summary>
    public List<int> adUnlockableCars = new List<int>();

    /// <summary>
    /// Pool the mystery box draws from: indices 2 to 58 minus adUnlockableCars, with owned cars
    /// pruned when a box opens.
    /// </summary>
    public List<int> buyableLockedCars = new List<int>();

    public Transform mysteryBoxPos;

    public Image reviveBar, shareBtnImage;

    public AudioClip mysteryRewardSfx, highscoreSfx;

    public GameObject[] joystickController;
    public Transform premiumHpMeter;
    /// <summary>
    /// Every AudioSource on the bgmusic object; index 1 is audible only off the run and index 2
    /// only during it.
    /// </summary>
    private AudioSource[] bgSpeakers;

    /// <summary>
    /// Latest capture, kept so share can send it and the next capture can free it.
    /// </summary>
    private Texture2D _screenShot;

    public TextMeshProUGUI resumeLabel;

    public GameObject premiumGOBtn;

    /// <summary>
    /// Set once the score passes the stored high score; both game over screens then play the high
    /// score punch and sound.
    /// </summary>
    private bool madeHighscore;

    void Start()
    {
        bgSpeakers = bgmusic.instance.GetComponents<AudioSource>();
        // Coin labels are written only when a saved value exists; otherwise they keep their scene
        // text.
        if (ES2.Exists("coin"))
        {
            coin = ES2.Load<int>("coin");
            foreach (TextMeshProUGUI t in coinLabel)
            {
                t.text = coin + string.Empty;
            }
        }

        if (ES2.Exists("highScore"))
        {
            highScore = ES2.Load<int>("highScore");
            highScoreLabel.text = highScore + string.Empty;
        }

        // With an empty adUnlockableCars this adds 57 indices (2 through 58); indices 0, 1 and 59
        // upward never enter the pool here.
        for (int i = 2; i < 59; i++)
        {
            if (!adUnlockableCars.Contains(i))
            {
                buyableLockedCars.Add(i);
            }
        }

        Transform playerCarPreviewAndModels = player.transform.GetChild(0);
        // Car 1 is the default when nothing has been saved yet.
        int equippedCar = ES2.Exists("equippedCar") ? ES2.Load<int>("equippedCar") : 1;
        List<int> boughtCarList = new List<int>();
        if (ES2.Exists("purchase"))
        {
            boughtCarList = ES2.LoadList<int>("purchase?tag=cars");
        }

        // Premium pack cars 61 to 69 join the owned list only in memory, for the checks below.
        if (ES2.Exists("premiumPack"))
        {
            for (int i = 61; i < 70; i++)
            {
                boughtCarList.Add(i);
            }
        }

        // A saved value of 0 means pick at random among owned cars; 0 is removed first so it
        // cannot pick itself.
        if (equippedCar == 0)
        {
            boughtCarList.Remove(0);
            equippedCar = boughtCarList[UnityEngine.Random.Range(0, boughtCarList.Count)];
        }

        // The box is offered only when 200 coins are affordable and the pool still holds a car the
        // player lacks.
        if (coin >= 200 && carsLeftToBuy(boughtCarList))
        {
            shopIndicator.SetActive(true);
            mysteryBoxPanel.SetActive(true);
            // With the "mysteryBox" key saved the box just sits in place; otherwise the key is
            // written and the box slides in, so it animates once per offer until openMysteryBox
            // deletes the key.
            if (ES2.Exists("mysteryBox"))
            {
                mysteryBox.transform.position = mysteryBoxPos.position;
            }
            else
            {
                ES2.Save("freeGift", "mysteryBox");

                // A zero-duration tween snaps the height, so only the horizontal slide is seen.
                mysteryBox.transform.DOMoveY(mysteryBoxPos.position.y, 0, false);
                mysteryBox.transform.DOMoveX(mysteryBoxPos.position.x, 0.5f, false).SetDelay(0.5f).SetEase(Ease.OutBack)
                    .OnComplete(() =>
                    {
                        mysteryBox.transform.DOPunchScale(new Vector3(0.2f, 0.2f, 0.2f), 0.5f, 5);
                    });
            }
        }

        // Children of the player's first child are laid out by car index, so equippedCar must be a
        // valid child index.
        playerCarPreviewAndModels.GetChild(equippedCar).gameObject.SetActive(true);
        activePlayerSkin = playerCarPreviewAndModels.GetChild(equippedCar);
        // For the listed cars the player's second child is hidden; openMysteryBox turns it back
        // on.
        switch (equippedCar)
        {
            case 22:
            case 61:
            case 63:
            case 64:
            case 66:
            case 68:
                player.transform.GetChild(1).gameObject.SetActive(false);
                break;
        }

        // First tick after 1 s, then every second; addScore ignores ticks while gameStarted is
        // false.
        InvokeRepeating(nameof(addTimeScore), 1, 1);
        spawnerScript = GetComponent<spawner>();
        playerMovementScript = player.GetComponent<playerMovement>();
        joyStickScript = player.GetComponent<SingleJoystickPlayerController>();
        // Gives the advert singleton a reference to this component.
        advert.instance.gameManagerScript = GetComponent<gameManager>();
        if (!ES2.Exists("premiumPack"))
        {
            premiumGOBtn.SetActive(true);
        }
    }

    void Update()
    {
        // The first tap after the run starts dismisses the control tutorial.
        if (Input.GetMouseButtonDown(0) && gameStarted && controlTut.activeSelf)
        {
            controlTut.SetActive(false);
        }
    }

    /// <summary>
    /// Only during a run: leaving the app freezes time behind the resume panel, and returning
    /// starts a countdown before time resumes.
    /// </summary>
    private void OnApplicationPause(bool pauseStatus)
    {
        if (gameStarted)
        {
            if (pauseStatus)
            {
                resumePanel.SetActive(true);
                Time.timeScale = 0;
            }
            else
            {
                StartCoroutine(resumeGame());
            }
        }
    }

    private void addTimeScore()
    {
        // Started on every tick, but addScore does nothing until gameStarted is true.
        StartCoroutine(addScore(1));
        if (gameStarted)
        {
            // Challenge ids 1 and 6 each gain one per second of play.
            challengeManagerScript.saveProgress(1, 1);
            challengeManagerScript.saveProgress(6, 1);
        }
    }

    public void startGame()
    {
        gameStarted = true;
        spawnerScript.enabled = true;
        _speaker.PlayOneShot(gameStartSfx);
        // Mutes the menu track and raises the play track; gameOver swaps them back.
        bgSpeakers[1].volume = 0.00f;
        bgSpeakers[2].volume = 0.08f;
        int equippedCar = ES2.Exists("equippedCar") ? ES2.Load<int>("equippedCar") : 1;
        // Cars above 60 start with 4 health and use premiumHpMeter, the old meter being hidden
        // before the reference is replaced.
        if (equippedCar > 60)
        {
            playerMovementScript.health = 4;
            playerMovementScript.hpMeter.gameObject.SetActive(false);
            playerMovementScript.hpMeter = premiumHpMeter;
            playerMovementScript.hpMeter.gameObject.SetActive(true);
        }
    }

    public void showRewardedAdForRevive()
    {
        // With "noadsPrem" saved the revive is granted directly; otherwise the ad is requested
        // under the "revive" tag.
        if (ES2.Exists("noadsPrem"))
        {
            revive();
        }
        else
        {
            advert.instance.showRewardedAd("revive", null);
        }
    }

    public void revive()
    {
        // Three seconds of invincibility, with the car flashing meanwhile.
        StartCoroutine(makeInvincible(3));
        iOSHapticController.instance.TriggerImpactMedium();

        // Joystick control was turned off by gameOver, so it is turned back on here.
        if (playerMovementScript.usingJoystick)
        {
            joyStickScript.enabled = true;
            foreach (GameObject o in joystickController)
            {
                o.SetActive(true);
            }
        }
        bgSpeakers[1].volume = 0.00f;
        bgSpeakers[2].volume = 0.08f;
        _speaker.PlayOneShot(reviveSfx);
        revivePanel.SetActive(false);
        gameoverPanel.SetActive(false);
        gamePanel.SetActive(true);
        // Setting gamePanel active and gameStarted true here makes the revive bar's completion
        // check in gameOver skip closeRevive.
        gameStarted = true;
        player.SetActive(true);
        player.transform.GetChild(2).GetChild(0).gameObject.SetActive(false);
        player.transform.GetChild(2).GetChild(1).gameObject.SetActive(false);
        // Health is restored with the same rule as startGame: 4 for cars above 60, otherwise 3;
        // e.g. car 61 gets 4, car 12 gets 3.
        int equippedCar = ES2.Exists("equippedCar") ? ES2.Load<int>("equippedCar") : 1;
        if (equippedCar > 60)
        {
            playerMovementScript.health = 4;
        }
        else
        {
            playerMovementScript.health = 3;
        }

        // Zero-duration scale back to 1 restores every health icon instantly.
        for (int i = 0; i < playerMovementScript.hpMeter.childCount; i++)
        {
            playerMovementScript.hpMeter.GetChild(i).DOScale(1, 0);
        }

        feverScript.resetFever();
    }

    public void closeRevive()
    {
        gameoverPanel.SetActive(true);
        revivePanel.SetActive(false);

        // Players who bought no-ads skip the interstitial check.
        if (!advert.instance.boughtNoAds)
        {
            advert.instance.checkIfWeCanShowAd();
        }

        if (madeHighscore)
        {
            highScoreLabel.transform.DOPunchScale(new Vector3(0.5f, 0.5f, 0.5f), 1, 5);
            _speaker.PlayOneShot(highscoreSfx);
        }
    }

    public IEnumerator gameOver()
    {
        // Stopping the run first makes addScore and the time tick stop counting.
        gameStarted = false;
        player.SetActive(false);
        gameoverGift.SetActive(true);

        if (playerMovementScript.usingJoystick)
        {
            joyStickScript.enabled = false;
            foreach (GameObject o in joystickController)
            {
                o.SetActive(false);
            }
        }

        if (feverScript.isFever)
        {
            feverScript.toggleFever(false);
        }

        bgSpeakers[1].volume = 0.08f;
        bgSpeakers[2].volume = 0.00f;

        // A one-second pause lets the crash play out before the game panel is hidden.
        yield return new WaitForSeconds(1);
        gamePanel.SetActive(false);


        // Second death goes straight to game over; the first opens the revive panel with a bar
        // that empties over 4 s.
        if (revived)
        {
            showGameOverScreen();
        }
        else
        {
            revived = true;
            revivePanel.SetActive(true);
            reviveBar.DOFillAmount(0, 4).OnComplete(() =>
            {
                // Still showing the revive panel with the game panel hidden means no revive was
                // taken, so the game over screen follows.
                if (revivePanel.activeSelf && !gamePanel.activeSelf)
                {
                    closeRevive();
                }
            });
        }
    }

    /// <summary>
    /// Same result screen as closeRevive, used when no revive panel was open.
    /// </summary>
    void showGameOverScreen()
    {
        gameoverPanel.SetActive(true);
        if (!advert.instance.boughtNoAds)
        {
            advert.instance.checkIfWeCanShowAd();
        }

        if (madeHighscore)
        {
            highScoreLabel.transform.DOPunchScale(new Vector3(0.5f, 0.5f, 0.5f), 1, 5);
            _speaker.PlayOneShot(highscoreSfx);
        }
    }

    private bool canRevive()
    {
        bool canRevive = false;
        // Score as a share of the high score; e.g. score 30 against 100 gives 30, which is at
        // least 20, so true.
        float scorePercentage = (float)score / highScore * 100;
        if (scorePercentage >= 20)
        {
            canRevive = true;
        }

        return canRevive;
    }

    public void restartGame()
    {
        // Reloading the active scene rebuilds every object, resetting the score, revived and the
        // fever state.
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
    }

    public IEnumerator addScore(int amount)
    {
        if (gameStarted)
        {
            int prevScore = score;
            score += amount;
            // Challenge ids 3 and 8 gain the added amount.
            challengeManagerScript.saveProgress(3, amount);
            challengeManagerScript.saveProgress(8, amount);
            
            foreach (TextMeshProUGUI t in scoreLabel)
            {
                t.text = score + string.Empty;
            }
            
            // The new high score is saved and reported each time the score passes it, not only at
            // game over.
            if (score > highScore)
            {
                highScore = score;
                ES2.Save(highScore, "highScore");
                madeHighscore = true;
                gameServiceManager.instance.reportScore(highScore);
                highScoreLabel.text = highScore + string.Empty;
            }

            // Amounts other than 1 show a floating popup; the per-second tick adds 1 and shows
            // none.
            if (amount != 1)
            {
                Transform popup = PoolBoss.SpawnInPool(scoreFx, scoreFxSpawnLoc.position, Quaternion.identity);
                popup.SetParent(scoreFxSpawnLoc);
                popup.localScale = new Vector3(1, 1, 1);
                popup.GetChild(0).GetComponent<TextMeshProUGUI>().text = "+ " + amount;
            }

            // Counts gameScoreLabel up one step per wait; a wait this short resumes no sooner than
            // the next frame, so large bonuses tick up over several frames.
            while (prevScore < score)
            {
                yield return new WaitForSeconds(0.0001f);
                prevScore++;
                gameScoreLabel.text = prevScore + string.Empty;
            }
        }
    }

    public void giveFeverBonus()
    {
        feverMultiplier++;
        // Bonus grows each time: first call adds 4, second 8, third 12.
        StartCoroutine(addScore(feverMultiplier * 4));
        iOSHapticController.instance.TriggerImpactLight();

        feverLabel.DOFade(1, 0.25f);
        TextMeshProUGUI multiplierLabel = feverLabel.transform.GetChild(0).GetComponent<TextMeshProUGUI>();
        multiplierLabel.text = "X" + feverMultiplier;
        //pulse multiplier

        seq = DOTween.Sequence();
        seq.Append(multiplierLabel.DOColor(Color.magenta, 0.25f));
        seq.Join(multiplierLabel.transform.DOPunchScale(new Vector3(1.3f, 1.3f, 1.3f), 0.25f, 10));
        seq.Append(multiplierLabel.DOColor(Color.white, 0.25f));
        seq.Join(multiplierLabel.transform.DOScale(new Vector3(1f, 1f, 1f), 0.25f));
    }

    public void resetFeverMultiplier()
    {
        feverMultiplier = 0;
        // Stops an unfinished pulse so it cannot recolour the label after it fades.
        if (seq != null)
        {
            seq.Kill();
        }

        feverLabel.transform.GetChild(0).GetComponent<TextMeshProUGUI>().DOFade(0, 0.25f);
        feverLabel.DOFade(0, 0.25f);
    }

    public IEnumerator addCoin(int amount)
    {
        int prevCoin = coin;
        coin += amount;
        // The new total is saved before any animation, so it persists even if the coroutine is
        // stopped.
        ES2.Save(coin, "coin");
        challengeManagerScript.saveProgress(2, amount);
        challengeManagerScript.saveProgress(7, amount);
        int coinSpawnLocIndex = 0;
        // Uses the last active spawn location, or index 0 when none is active.
        for (int i = 0; i < coinUIFxSpawnLoc.Length; i++)
        {
            if (coinUIFxSpawnLoc[i].gameObject.activeInHierarchy)
            {
                coinSpawnLocIndex = i;
            }
        }

        yield return new WaitForSeconds(0.25f);
        Transform popup = PoolBoss.SpawnInPool(coinUIFx, coinUIFxSpawnLoc[coinSpawnLocIndex].position,
            Quaternion.identity);
        popup.SetParent(coinUIFxSpawnLoc[coinSpawnLocIndex]);
        popup.localScale = new Vector3(1, 1, 1);
        popup.GetChild(0).GetComponent<TextMeshProUGUI>().text = "+ " + amount;

        // The coin labels count up one coin every 0.01 s from the old total.
        while (prevCoin < coin)
        {
            yield return new WaitForSeconds(0.01f);
            prevCoin++;
            foreach (TextMeshProUGUI t in coinLabel)
            {
                t.text = prevCoin + string.Empty;
            }
        }
    }

    public IEnumerator subCoin(int amount)
    {
        int prevCoin = coin;
        coin -= amount;
        ES2.Save(coin, "coin");
        // Below 200 coins the shop indicator goes off, matching the offer check in Start.
        if (coin < 200)
        {
            shopIndicator.SetActive(false);
        }

        challengeManagerScript.saveProgress(2, amount);
        challengeManagerScript.saveProgress(7, amount);
        int coinSpawnLocIndex = 0;
        for (int i = 0; i < coinUIFxSpawnLoc.Length; i++)
        {
            if (coinUIFxSpawnLoc[i].gameObject.activeInHierarchy)
            {
                coinSpawnLocIndex = i;
            }
        }

        Transform popup = PoolBoss.SpawnInPool(coinUIFx, coinUIFxSpawnLoc[coinSpawnLocIndex].position,
            Quaternion.identity);
        popup.SetParent(coinUIFxSpawnLoc[coinSpawnLocIndex]);
        popup.localScale = new Vector3(1, 1, 1);
        popup.GetChild(0).GetComponent<TextMeshProUGUI>().text = "- " + amount;

        while (prevCoin > coin)
        {
            yield return new WaitForSeconds(0.01f);
            prevCoin--;
            foreach (TextMeshProUGUI t in coinLabel)
            {
                t.text = prevCoin + string.Empty;
            }
        }
    }

    public IEnumerator makeInvincible(float delay)
    {
        playerMovementScript.invincible = true;
        Sequence seq = DOTween.Sequence();
        List<Material> playerMaterials = new List<Material>();
        // The car at sibling index 69 keeps its meshes on two children; every other skin has one
        // renderer on itself.
        if (activePlayerSkin.GetSiblingIndex() == 69)
        {
            // Reading .material gives each renderer its own material copy, so the flashing affects
            // only this car.
            playerMaterials.Add(activePlayerSkin.GetChild(0).GetComponent<MeshRenderer>().material);
            playerMaterials.Add(activePlayerSkin.GetChild(1).GetComponent<MeshRenderer>().material);
        }
        else
        {
            playerMaterials.Add(activePlayerSkin.GetComponent<MeshRenderer>().material);
        }

        foreach (Material playerM in playerMaterials)
        {
            // Alpha toward 0.8 and texture power toward 0.25 over 0.15 s, looped back and forth
            // until killed.
            seq.Join(playerM.DOFloat(0.8f, "_Alpha", 0.15f));
            seq.Join(playerM.DOFloat(0.25f, "_MainTexPower", 0.15f));
            seq.SetLoops(-1, LoopType.Yoyo);
        }

        yield return new WaitForSeconds(delay);
        // After the delay the loop is killed and both values ease back to 0 and 1 over 0.25 s.
        playerMovementScript.invincible = false;
        seq.Kill();

        foreach (Material playerM in playerMaterials)
        {
            playerM.DOFloat(0, "_Alpha", 0.25f);
            playerM.DOFloat(1, "_MainTexPower", 0.25f);
        }
    }

    public void showRewardedAdForCoins(GameObject coinContainer)
    {
        // The container goes to the ad call together with the "coin" tag.
        advert.instance.showRewardedAd("coin", coinContainer);
    }

    public void giftCoins(int amount)
    {
        StartCoroutine(addCoin(amount));
        _speaker.PlayOneShot(rewardSfx);
        iOSHapticController.instance.TriggerImpactLight();
    }

    public void publisher()
    {
        // Opens the publisher's site in the browser.
        Application.OpenURL("http://lorvorix.com/");
    }

    public void rateUs()
    {
        // Opens the game's store page in the browser.
        Application.OpenURL("https://play.google.com/store/apps/details?id=com.telbetor.carvscops");
    }

    IEnumerator resumeGame()
    {
        resumeLabel.text = "3";
        // Real-time waits are needed because timeScale is 0 here; scaled waits would never end.
        // The count takes 1.5 s.
        yield return new WaitForSecondsRealtime(0.5f);
        resumeLabel.text = "2";
        yield return new WaitForSecondsRealtime(0.5f);
        resumeLabel.text = "1";
        yield return new WaitForSecondsRealtime(0.5f);
        Time.timeScale = 1;
        resumePanel.SetActive(false);
    }

    public void openMysteryBox()
    {
        // Deleting the key makes the box slide in again at the next offer.
        ES2.Delete("mysteryBox");

        StartCoroutine(subCoin(200));
        mysteryBoxPanel.GetComponent<Image>().enabled = true;
        // Both buttons are blocked until the reveal finishes, so the box cannot be opened twice
        // during its roughly one-second animation.
        mysteryBoxPanel.GetComponent<Button>().interactable = false;
        mysteryBox.transform.GetChild(0).GetComponent<Button>().interactable = false;
        _speaker.PlayOneShot(mysteryRewardSfx);
        Sequence seq = DOTween.Sequence();
        seq.Append(mysteryBox.transform.DOLocalMove(Vector3.zero, 0.25f, false));
        seq.Join(mysteryBox.transform.DOScale(2, 0.25f));
        seq.Append(mysteryBox.transform.DOPunchScale(new Vector3(0.2f, 0.2f, 0.2f), 0.5f, 10));
        seq.Join(mysteryBox.transform.DOPunchRotation(new Vector3(0, 0, 5), 0.5f, 10));
        seq.Append(mysteryBox.transform.DOScale(0, 0.25f));
        seq.SetEase(Ease.Linear);
        seq.OnComplete(() =>
        {
            iOSHapticController.instance.TriggerImpactLight();
            // All car models on the player are hidden first, then only the awarded one is shown.
            Transform playerCarPreviewAndModels = player.transform.GetChild(0);
            List<int> boughtCarList =
                ES2.Exists("purchase?tag=cars") ? ES2.LoadList<int>("purchase?tag=cars") : new List<int>();
            for (int i = 0; i < playerCarPreviewAndModels.childCount; i++)
            {
                playerCarPreviewAndModels.GetChild(i).gameObject.SetActive(false);
                // Owned cars leave the pool so the draw can only award a new car.
                if (boughtCarList.Contains(i))
                {
                    buyableLockedCars.Remove(i);
                }
            }

            // Draw from the pruned pool; the pick is saved as owned and as the equipped car.
            int randomCarIndex = buyableLockedCars[UnityEngine.Random.Range(0, buyableLockedCars.Count)];
            boughtCarList.Add(randomCarIndex);
            ES2.Save(boughtCarList, "purchase?tag=cars");
            mysteryCarBody.SetActive(true);
            // Children of mysteryCarBody share the player's car indexing, so the same index shows
            // the matching reward model.
            Transform randomCar = mysteryCarBody.transform.GetChild(randomCarIndex);
            randomCar.gameObject.SetActive(true);
            randomCar.DOPunchScale(new Vector3(0.5f, 0.5f, 0.5f), 0.5f, 8);
            playerCarPreviewAndModels.GetChild(randomCarIndex).gameObject.SetActive(true);
            activePlayerSkin = playerCarPreviewAndModels.GetChild(randomCarIndex);
            ES2.Save(randomCarIndex, "equippedCar");
            // Turns the player's second child back on in case Start hid it for the previous car.
            player.transform.GetChild(1).gameObject.SetActive(true);
            mysteryBoxPanel.GetComponent<Button>().interactable = true;
            mysteryBox.transform.GetChild(0).GetComponent<Button>().interactable = true;
        });
    }

    public void closeMysteryBox()
    {
        // Hiding every reward model leaves only the next award visible next time.
        for (int i = 0; i < mysteryCarBody.transform.childCount; i++)
        {
            mysteryCarBody.transform.GetChild(i).gameObject.SetActive(false);
        }

        mysteryCarBody.SetActive(false);
        mysteryBoxPanel.SetActive(false);
    }

    public void TakeScreenShot()
    {
        shareCanvas.SetActive(true);
        // The share canvas shows the high score and this run's score only while the capture is
        // rendered.
        shareCanvas.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = highScore + string.Empty;
        shareCanvas.transform.GetChild(1).GetComponent<TextMeshProUGUI>().text = score + string.Empty;
        _cam.transform.localPosition = new Vector3(0, 5, 80);
        // A 1024 by 1024 target with a 24-bit depth buffer, matching the texture read below.
        RenderTexture renderTexture = new RenderTexture(1024, 1024, 24);

        _cam.GetComponent<Camera>().targetTexture = renderTexture;
        // The previous capture and the sprite made from it are freed before a new one is taken.
        if (_screenShot != null)
        {
            Destroy(shareBtnImage.sprite);
            Destroy(_screenShot);
        }

        _screenShot = new Texture2D(1024, 1024, TextureFormat.RGB24, false);
        _cam.GetComponent<Camera>().Render();
        // ReadPixels copies from the active render texture, so it is set just before the read and
        // cleared after.
        RenderTexture.active = renderTexture;
        _screenShot.ReadPixels(new Rect(0, 0, 1024, 1024), 0, 0);
        _screenShot.Apply();

        _cam.GetComponent<Camera>().targetTexture = null;
        RenderTexture.active = null;
        // The camera is detached from the temporary target before it is destroyed.
        Destroy(renderTexture);
        // The share button shows the capture as a sprite with its pivot at the bottom left.
        shareBtnImage.sprite = Sprite.Create(_screenShot, new Rect(0f, 0f, 1024, 1024), new Vector2(0f, 0f));
        shareCanvas.SetActive(false);
        _cam.transform.localPosition = Vector3.zero;
    }

    public void share()
    {
        // Sends the latest capture with the current score.
        gameServiceManager.instance.share(_screenShot, score);
    }

    public void showLeadersboard()
    {
        gameServiceManager.instance.ShowLeaderboard();
    }

    /// <summary>
    /// True as soon as one pool index is missing from the owned list; an empty pool gives false.
    /// </summary>
    private bool carsLeftToBuy(List<int> boughtCars)
    {
        foreach (int index in buyableLockedCars)
        {
            if (!boughtCars.Contains(index))
            {
                return true;
            }
        }

        return false;
    }

    public void goToPremPack()
    {
        // LoadScene takes effect later in the frame, so the flag below is still set before the new
        // scene runs.
        SceneManager.LoadScene(1);
        advert.instance.showPremPack = true;
    }
}
