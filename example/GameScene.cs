/*
 * Builds the object tree the game runs on and returns its gameManager, with each field pointing at
 * the matching new object. Small helpers make named objects under an optional parent in a chosen
 * active state, text labels, a 70-car model set and pip meters. Build calls them in order and
 * assigns the fields as it goes. In this engine Awake runs inside AddComponent when the object is
 * active, while Start and Update wait for the first Engine.Run frame.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// The game scene built in code, as the scene file would hold it: the objects that gameManager's fields
// name, wired to them, in their starting states.
public static class GameScene
{
    /// <summary>
    /// SetParent keeps the world position, and a new object starts at the origin. So a child made
    /// under a parent that has already moved gets the opposite offset as its local position.
    /// </summary>
    private static GameObject make(string name, Transform parent = null, bool active = true)
    {
        GameObject o = new GameObject(name);
        o.transform.SetParent(parent);
        o.SetActive(active);
        return o;
    }

    private static TextMeshProUGUI label(string name, Transform parent)
    {
        return make(name, parent).AddComponent<TextMeshProUGUI>();
    }

    // 70 inactive car models, each with its own material; car 69's mesh is split over two children.
    private static GameObject cars(string name, Transform parent)
    {
        GameObject models = make(name, parent);
        for (int i = 0; i < 70; i++)
        {
            // Cars are added in index order, so "car i" is child i of the set, which is the number
            // GetSiblingIndex gives for it.
            GameObject car = make("car " + i, models.transform, false);
            // The array picks which objects get a renderer: the car itself for every index but 69,
            // and for 69 only its two children, so car 69 has no renderer of its own. Each
            // renderer gets a separate Material.
            foreach (GameObject part in i == 69 ? new[] { make("part 0", car.transform), make("part 1", car.transform) } : new[] { car })
            {
                part.AddComponent<MeshRenderer>().material = new Material();
            }
        }

        return models;
    }

    private static Transform meter(string name, int pips, bool active)
    {
        GameObject m = make(name, null, active);
        for (int i = 0; i < pips; i++)
        {
            make("pip " + i, m.transform);
        }

        return m.transform;
    }

    public static gameManager Build()
    {
        GameObject manager = make("gameManager");
        // Any Awake on gameManager runs inside this AddComponent, before any field below is
        // assigned.
        gameManager gm = manager.AddComponent<gameManager>();
        // Added disabled, so Engine.Run calls neither its Start nor its Update until it is
        // enabled.
        manager.AddComponent<spawner>().enabled = false;
        gm._speaker = manager.AddComponent<AudioSource>();
        gm.gameStartSfx = new AudioClip { name = "gameStart" };
        gm.reviveSfx = new AudioClip { name = "revive" };
        gm.rewardSfx = new AudioClip { name = "reward" };
        gm.mysteryRewardSfx = new AudioClip { name = "mysteryReward" };
        gm.highscoreSfx = new AudioClip { name = "highscore" };

        GameObject music = make("bgmusic");
        music.AddComponent<bgmusic>();
        // i = 0 and i = 2 get volume 0, and i = 1 gets 0.08.
        for (int i = 0; i < 3; i++)
        {
            music.AddComponent<AudioSource>().volume = i == 1 ? 0.08f : 0;
        }

        GameObject cam = make("camera");
        cam.AddComponent<Camera>();
        gm._cam = cam.transform;

        gm.player = make("player");
        cars("cars", gm.player.transform);
        make("shadow", gm.player.transform);
        GameObject crash = make("crash", gm.player.transform);
        make("smoke", crash.transform, false);
        make("fire", crash.transform, false);
        playerMovement movement = gm.player.AddComponent<playerMovement>();
        movement.hpMeter = meter("hpMeter", 3, true);
        movement.usingJoystick = true;
        gm.player.AddComponent<SingleJoystickPlayerController>();
        gm.premiumHpMeter = meter("premiumHpMeter", 4, false);
        gm.joystickController = new[] { make("joystick"), make("joystickBase") };

        gm.gamePanel = make("gamePanel");
        gm.gameScoreLabel = label("gameScore", gm.gamePanel.transform);
        gm.scoreFxSpawnLoc = make("scoreFxSpawnLoc", gm.gamePanel.transform).transform;
        gm.controlTut = make("controlTut");
        gm.revivePanel = make("revivePanel", null, false);
        gm.reviveBar = make("reviveBar", gm.revivePanel.transform).AddComponent<Image>();
        gm.gameoverPanel = make("gameoverPanel", null, false);
        gm.scoreLabel = new[] { label("score", gm.gameoverPanel.transform) };
        gm.highScoreLabel = label("highScore", gm.gameoverPanel.transform);
        // coinLabel and coinUIFxSpawnLoc share one order: index 0 sits at the root and index 1
        // under the game-over panel.
        gm.coinLabel = new[] { label("coins", null), label("shopCoins", gm.gameoverPanel.transform) };
        gm.coinUIFxSpawnLoc = new[] { make("coinFxSpawnLoc", null).transform, make("gameoverCoinFxSpawnLoc", gm.gameoverPanel.transform).transform };
        gm.gameoverGift = make("gameoverGift", null, false);
        gm.shopIndicator = make("shopIndicator", null, false);
        gm.premiumGOBtn = make("premiumGOBtn", null, false);
        gm.resumePanel = make("resumePanel", null, false);
        gm.resumeLabel = label("resumeCountdown", gm.resumePanel.transform);

        gm.feverLabel = label("fever", null);
        gm.feverLabel.color = new Color(1, 1, 1, 0);
        label("multiplier", gm.feverLabel.transform).color = new Color(1, 1, 1, 0);
        gm.scoreFx = make("scoreFx").transform;
        label("text", gm.scoreFx);
        gm.coinUIFx = make("coinFx").transform;
        label("text", gm.coinUIFx);

        gm.mysteryBoxPanel = make("mysteryBoxPanel", null, false);
        gm.mysteryBoxPanel.AddComponent<Image>().enabled = false;
        gm.mysteryBoxPanel.AddComponent<Button>();
        gm.mysteryBox = make("mysteryBox", gm.mysteryBoxPanel.transform);
        gm.mysteryBox.transform.position = new Vector3(-10, -10, 0);
        // mysteryBox was just moved to (-10, -10, 0), so "open" keeps world position (0, 0, 0) and
        // gets local position (10, 10, 0).
        make("open", gm.mysteryBox.transform).AddComponent<Button>();
        gm.mysteryBoxPos = make("mysteryBoxPos").transform;
        gm.mysteryBoxPos.position = new Vector3(0, 2, 0);
        // A second car set, separate from the player's. cars leaves its root active, so it is
        // switched off here, and the cars inside are already inactive.
        gm.mysteryCarBody = cars("mysteryCarBody", null);
        gm.mysteryCarBody.SetActive(false);
        gm.adUnlockableCars = new List<int> { 7, 15, 30 };

        gm.shareCanvas = make("shareCanvas", null, false);
        label("best", gm.shareCanvas.transform);
        label("score", gm.shareCanvas.transform);
        gm.shareBtnImage = make("shareButton").AddComponent<Image>();

        GameObject rules = make("rules");
        // fever needs the manager because switching fever off calls its resetFeverMultiplier.
        gm.feverScript = rules.AddComponent<fever>();
        gm.feverScript.gameManagerScript = gm;
        gm.challengeManagerScript = rules.AddComponent<challengeManager>();
        return gm;
    }
}
