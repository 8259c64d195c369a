// The game's two scenes, "garage" and "race_1", built in code: each object that a script's public field,
// Find, GetChild or GetComponent reaches, named as the scripts look it up. Sprites and clips are blank placeholders.
using System;
using UnityEngine;
using UnityEngine.UI;

public static class Scenes
{
    /// <summary>
    /// A scene's index is its place in this array. Host.Start loads index 0, the garage, and
    /// Application.LoadLevel(name) turns "race_1" into 1.
    /// </summary>
    public static readonly (string name, Action build)[] BuildOrder = { ("garage", Garage), ("race_1", Race) };

    // Name, price, HP, mass and each gear's top speed.
    static readonly (string name, int price, float hp, float mass, float[] gears)[] Models =
    {
        ("Hatch", 0, 150, 120, new float[] { 60, 100, 140, 180, 220 }),
        ("Coupe", 900, 190, 130, new float[] { 65, 105, 145, 185, 225, 265 }),
        ("Muscle", 5000, 320, 170, new float[] { 70, 115, 160, 205, 250 }),
    };

    // Where the body kit's part colliders sit on the car.
    static readonly (string name, float x, float y)[] PartSpots =
    {
        ("front bumper", 2.2f, -0.2f), ("rear bumper", -2.2f, -0.2f), ("sideskirt", 0f, -0.5f), ("hood", 1.3f, 0.35f),
        ("trunk", -1.5f, 0.35f), ("wing", -1.9f, 0.8f), ("head light", 1.9f, 0.15f), ("tail light", -2f, 0.15f),
    };

    /// <summary>
    /// The race's finish object is placed at this x.
    /// </summary>
    public const float FinishX = 250;

    /// <summary>
    /// Everything is built before Host wakes any script, so each Awake sees every field set here.
    /// At load the Canvas shows only TopBar, CarInfo and Loading, since the other panels start
    /// inactive.
    /// </summary>
    static void Garage()
    {
        Common();
        // The main_menu fields are filled right after AddComponent. This is safe because Load
        // wakes the behaviours only after build returns.
        var menu = Add("main_menu").AddComponent<main_menu>();
        // These are the inactive prefabs from Cars, not cars on the road.
        menu.cars = Cars();
        menu.spawn = Add("spawn").transform;
        menu.click_fx = Add("click_fx").AddComponent<AudioSource>();
        menu.click1 = Clip("click1");
        menu.click2 = Clip("click2");
        menu.tone1 = Clip("tone1");
        var music = Add("music");
        music.AddComponent<AudioSource>();
        music.AddComponent<random_song>().Songs = new[] { Clip("song 1"), Clip("song 2"), Clip("song 3") };

        var canvas = Panel("Canvas", null);
        menu.Bank = Label("Bank", Panel("TopBar", canvas));
        menu.car_info = Label("car_info", Panel("CarInfo", canvas));
        // The car_info label itself starts off, while its CarInfo panel stays on.
        menu.car_info.gameObject.SetActive(false);
        menu.Menu = Panel("Menu", canvas, false);
        menu.Garage = Panel("Garage", canvas, false);
        // Its children are made in order: "label" first, then the "price" text.
        menu.car_price = Panel("car_price", menu.Garage);
        Panel("label", menu.car_price);
        Label("price", menu.car_price);
        menu.Body = Panel("Body", canvas, false);
        menu.SelectTab = Panel("SelectTab", canvas, false);
        menu.SelectedPartName = Label("SelectedPartName", menu.SelectTab);
        // The part price starts as "100$", and the script keeps its GameObject rather than its
        // Text.
        menu.part_price = Label("part_price", menu.SelectTab, "100$").gameObject;
        menu.PaintTab = Panel("PaintTab", canvas, false);
        menu.Engine = Panel("Engine", canvas, false);
        menu.StagesTab = Panel("StagesTab", canvas, false);
        menu.stage_price = Label("stage_price", Panel("price", menu.StagesTab));
        menu.stage_hp = Label("stage_hp", Panel("gain", menu.StagesTab));
        menu.stages = Panel("stages", menu.StagesTab).transform;
        // Five stage marks, "mark 1" to "mark 5", all start inactive.
        for (int i = 1; i <= 5; i++) Panel("mark " + i, menu.stages.gameObject, false);
        menu.RimsTab = Panel("RimsTab", canvas, false);
        menu.rims_price = Label("rims_price", menu.RimsTab, "600$").gameObject;
        menu.Setup = Panel("Setup", canvas, false);
        var gearbox = Panel("gearbox", menu.Setup);
        // There are always six gear sliders, as many as the Coupe's gears; the other models have
        // five.
        for (int i = 1; i <= 6; i++) Slider("gear " + i, gearbox);
        // MaxRPM sits directly under Setup, beside gearbox and not in it.
        Slider("MaxRPM", menu.Setup);
        menu.DecalsTab = Panel("DecalsTab", canvas, false);
        Panel("buy", menu.DecalsTab);
        Panel("remove", menu.DecalsTab);
        menu.decal_price = Label("decal_price", menu.DecalsTab, "150$").gameObject;
        menu.Map = Panel("Map", canvas, false);
        menu.MapMenu = Panel("MapMenu", canvas, false);
        menu.LocalRaceTab = Panel("LocalRaceTab", canvas, false);
        menu.ip_connect = Panel("ip_connect", menu.LocalRaceTab).AddComponent<InputField>();
        // The InputField stub sends each new text to its listeners, so setting ip_connect's text
        // calls menu.SetIP.
        menu.ip_connect.onValueChanged.AddListener(menu.SetIP);
        menu.Bet = Label("Bet", menu.LocalRaceTab);
        menu.State = Label("State", menu.LocalRaceTab);
        // The lobby sits inside LocalRaceTab and starts hidden.
        menu.LocalRaceLobby = Panel("LocalRaceLobby", menu.LocalRaceTab, false);
        menu.YourIP = Label("YourIP", menu.LocalRaceLobby);
        menu.loadingScreen = Panel("Loading", canvas);
    }

    /// <summary>
    /// The race scene gives the HUD and race1 their own NetworkViews, and race1 gets its own copies
    /// of the car prefabs.
    /// </summary>
    static void Race()
    {
        Common();
        // This is a second ground, higher than Common's ground at -1.2.
        Add("ground_bot", y: 0.8f);
        var canvas = Panel("Canvas", null);
        var hud = canvas.AddComponent<race_hud>();
        canvas.AddComponent<NetworkView>();
        hud.finish = Add("finish", x: FinishX).transform;
        var race = Add("race1", y: -0.5f).AddComponent<race1>();
        // The race script keeps the NetworkView added to its own object.
        race.netview = race.gameObject.AddComponent<NetworkView>();
        race.cars = Cars();
        race.hud = hud;
        race.bot_spawn = Add("bot_spawn", y: 1.5f).transform;

        race.lobby = Panel("Lobby", canvas);
        race.State = Label("State", race.lobby);
        race.YourIP = Label("YourIP", race.lobby);
        // The start button starts hidden inside the lobby.
        race.start_bt = Panel("start_bt", race.lobby, false);
        var gauges = Panel("Gauges", canvas);
        hud.rpm_pointer = Rect("rpm_pointer", gauges);
        hud.speed_pointer = Rect("speed_pointer", gauges);
        hud.boost_pointer = Rect("boost_pointer", gauges);
        hud.rpmMask = Rect("rpmMask", gauges);
        var timers = Panel("Timers", canvas);
        hud.Racetime = Label("Racetime", timers);
        hud.Time100 = Label("Time100", timers);
        hud.LightFX = Panel("LightFX", canvas).AddComponent<Image>();
        // Color.clear has zero alpha, so the light overlay starts invisible.
        hud.LightFX.color = Color.clear;
        hud.GasButton = Panel("GasButton", canvas);
        // Only the gas button starts shown; shift and nitro are hidden.
        hud.ShiftButton = Panel("ShiftButton", canvas, false);
        hud.NitroButton = Panel("NitroButton", canvas, false);
        hud.NitroAmount = Rect("NitroAmount", hud.NitroButton);
        hud.FinishTab = Panel("FinishTab", canvas, false);
        var dialog = Panel("Dialog", hud.FinishTab);
        // The finish dialog holds three labels, in order: state, prize and time.
        foreach (var name in new[] { "state", "prize", "time" }) Label(name, dialog);
    }

    /// <summary>
    /// Both scenes get a camera tagged MainCamera and a ground at y -1.2.
    /// </summary>
    static void Common()
    {
        var camera = Add("Main Camera");
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>();
        Add("ground", y: -1.2f);
    }

    // The car prefabs sit under an inactive holder, so that they don't run.
    static GameObject[] Cars()
    {
        // Each call makes its own inactive holder, so the garage and the race each build fresh
        // prefabs.
        var holder = Add("prefabs", active: false);
        var sticker = Add("sticker", holder);
        sticker.AddComponent<SpriteRenderer>();
        // The sticker prefab and these four decal sprites are shared by every car from this call.
        var decals = new[] { new Sprite { name = "flames" }, new Sprite { name = "stripes" }, new Sprite { name = "star" }, new Sprite { name = "number" } };
        // ConvertAll keeps the order of Models, so car 0 is the Hatch, 1 the Coupe and 2 the
        // Muscle.
        return Array.ConvertAll(Models, model => Car(holder, model, sticker, decals));
    }

    static GameObject Car(GameObject holder, (string name, int price, float hp, float mass, float[] gears) model, GameObject sticker, Sprite[] decals)
    {
        var car = Add(model.name, holder);
        car.tag = "Player";
        car.AddComponent<SpriteRenderer>();
        // The body mass comes from the model, for example 120 for the Hatch.
        car.AddComponent<Rigidbody2D>().mass = model.mass;
        car.AddComponent<NetworkView>();
        var controller = car.AddComponent<CarController>();
        controller.price = model.price;
        controller.HP = model.hp;
        // The gears are cloned, so changing one controller's Gears leaves Models and the other
        // scene's cars untouched.
        controller.Gears = (float[])model.gears.Clone();
        controller.f_bumpers = Variants(car, "front bumper", 3);
        controller.r_bumpers = Variants(car, "rear bumper", 3);
        controller.sideskirts = Variants(car, "sideskirt", 2);
        controller.hoods = Variants(car, "hood", 2);
        // The second hood is renamed from "hood 1" to "hood carbon".
        controller.hoods[1].name = "hood carbon";
        controller.trunks = Variants(car, "trunk", 2);
        controller.wings = Variants(car, "wing", 3);
        controller.headlights = Variants(car, "head light", 2);
        controller.taillights = Variants(car, "tail light", 2);

        // The part colliders sit under an inactive holder. Each is tagged "part", measures 0.4 by
        // 0.3, and sits at its PartSpots offset.
        var parts = Add("parts", car, active: false);
        foreach (var (name, x, y) in PartSpots)
        {
            var part = Add(name, parts, x, y);
            part.tag = "part";
            part.AddComponent<BoxCollider2D>().size = new Vector2(0.4f, 0.3f);
        }
        // This is an empty holder with no components.
        Add("decals", car);
        foreach (var name in new[] { "shadow", "mask", "gloss" }) Add(name, car).AddComponent<SpriteRenderer>();

        // The front tire's friction (13) is well above the rear's (5).
        controller.f_tire = new PhysicsMaterial2D { name = "front tire", friction = 13 };
        controller.r_tire = new PhysicsMaterial2D { name = "rear tire", friction = 5 };
        controller.FrontWheel = Wheel(car, "front wheel", 1.5f, controller.f_tire);
        controller.RearWheel = Wheel(car, "rear wheel", -1.5f, controller.r_tire);
        // Both joints sit on the car body. FSpring is added first, and each joint connects to its
        // wheel's Rigidbody2D.
        controller.FSpring = car.AddComponent<WheelJoint2D>();
        controller.FSpring.connectedBody = controller.FrontWheel;
        controller.RSpring = car.AddComponent<WheelJoint2D>();
        controller.RSpring.connectedBody = controller.RearWheel;

        controller.Fsmoke = Add("front smoke", car, 1.5f, -0.9f).AddComponent<ParticleSystem>();
        controller.Rsmoke = Add("rear smoke", car, -1.5f, -0.9f).AddComponent<ParticleSystem>();
        controller.Skid = Add("skid", car).AddComponent<AudioSource>();
        controller.EngineSound = Add("engine", car).AddComponent<AudioSource>();
        controller.BOV = Add("blow-off valve", car).AddComponent<AudioSource>();
        controller.Turbo = Add("turbo", car).AddComponent<AudioSource>();
        // The backfire object, behind the car at x -2.4, carries both the particle system and an
        // AudioSource.
        var backfire = Add("backfire", car, -2.4f, -0.3f);
        controller.BackFire = backfire.AddComponent<ParticleSystem>();
        backfire.AddComponent<AudioSource>();
        controller.BackFireColor = new Color(1f, 0.5f, 0f);
        controller.NitrousColor = new Color(0.3f, 0.5f, 1f);
        controller.decals = decals;
        controller.sticker_prefab = sticker;
        return car;
    }

    // The first variant is on, the others off.
    static GameObject[] Variants(GameObject car, string name, int count)
    {
        var variants = new GameObject[count];
        for (int i = 0; i < count; i++)
        {
            variants[i] = Add(name + " " + i, car, active: i == 0);
            variants[i].AddComponent<SpriteRenderer>();
        }
        return variants;
    }

    // Rims first, the drag tire last, each with a smoke child.
    static Rigidbody2D Wheel(GameObject car, string name, float x, PhysicsMaterial2D tire)
    {
        // Wheels sit at y -0.6 under the car, and the callers place them at x 1.5 and -1.5. Their
        // collider has radius 0.35 and uses the tire material given.
        var wheel = Add(name, car, x, -0.6f);
        var collider = wheel.AddComponent<CircleCollider2D>();
        collider.radius = 0.35f;
        collider.sharedMaterial = tire;
        foreach (var look in new[] { "rim 0", "rim 1", "rim 2", "drag tire" })
        {
            // Only "rim 0" starts active, and each look's "smoke" child starts inactive.
            var rim = Add(look, wheel, active: look == "rim 0");
            rim.AddComponent<SpriteRenderer>();
            Add("smoke", rim, active: false);
        }
        // The Rigidbody2D is added last, after the looks, and returned for the joint to connect.
        return wheel.AddComponent<Rigidbody2D>();
    }

    static GameObject Add(string name, GameObject parent = null, float x = 0, float y = 0, bool active = true)
    {
        var created = new GameObject(name);
        // The parent is set before the position, so x and y are local to the parent, and activity
        // is set last.
        if (parent != null) created.transform.parent = parent.transform;
        created.transform.localPosition = new Vector3(x, y, 0);
        created.SetActive(active);
        return created;
    }

    static GameObject Panel(string name, GameObject parent, bool active = true)
    {
        // UI panels get a RectTransform and no position. They are active unless told otherwise.
        var panel = new GameObject(name, typeof(RectTransform));
        if (parent != null) panel.transform.parent = parent.transform;
        panel.SetActive(active);
        return panel;
    }

    static Text Label(string name, GameObject parent, string text = "")
    {
        // A label is a panel with a Text, so it can also be used as a parent, as Bank's TopBar is
        // not.
        var label = Panel(name, parent).AddComponent<Text>();
        label.text = text;
        return label;
    }

    /// <summary>
    /// This returns the new panel's transform, cast to RectTransform.
    /// </summary>
    static RectTransform Rect(string name, GameObject parent) { return (RectTransform)Panel(name, parent).transform; }

    // A slider with its number under "value", as the second child.
    static void Slider(string name, GameObject parent)
    {
        var slider = Panel(name, parent);
        slider.AddComponent<Slider>();
        // "value" holds "label" and then the "number" text.
        var value = Panel("value", slider);
        Panel("label", value);
        Label("number", value);
    }

    /// <summary>
    /// This is a blank clip that carries only its name.
    /// </summary>
    static AudioClip Clip(string name) { return new AudioClip { name = name }; }
}
