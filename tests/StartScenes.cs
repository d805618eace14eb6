/*
 * Builds in code the UI object trees that the start's scenes supply, wiring each field the
 * controllers read to a child object with the right component. Child creates and parents one
 * object. Overlay builds the HUD, the bottom bar with its ticker and the quest notification under
 * a given owner. MainMenu and ShopHome each build their controller, add an Overlay owned by it and
 * only then activate both. Roots stay inactive while fields are assigned, so Unity runs no Awake
 * or OnEnable before the references are set.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

// The root objects and fields that the code reads of the scenes the start goes on to (a test builds them when the level loads, as the scene file would): MainMenu with its Overlay, and the additive ShopHome.
public static class StartScenes
{
	static GameObject Child(GameObject parent, string name, params Type[] components)
	{
		GameObject child = new GameObject(name, components);
		// false keeps the child's local position, rotation and scale instead of preserving its
		// world placement.
		child.transform.SetParent(parent.transform, false);
		return child;
	}

	static T Child<T>(GameObject parent, string name) where T : Component
	{
		// Every typed child is a UI element: it always gets a RectTransform next to T.
		return Child(parent, name, typeof(RectTransform), typeof(T)).GetComponent<T>();
	}

	public static Overlay Overlay(SceneController owner)
	{
		GameObject root = new GameObject("Overlay", typeof(RectTransform), typeof(Canvas));
		// The overlay root stays inactive here; MainMenu and ShopHome activate it after their own
		// root.
		root.SetActive(false);
		Overlay overlay = root.AddComponent<Overlay>();
		overlay.Owner = owner;

		overlay.HUD = Child<HUDController>(root, "HUD");
		overlay.HUD.PlayerName = Child<Text>(overlay.HUD.gameObject, "PlayerName");

		BottomBar bar = overlay.BottomBar = Child<BottomBar>(root, "BottomBar");
		bar.Owner = overlay;
		bar.Ticker = Child(bar.gameObject, "Ticker", typeof(RectTransform));
		// The Ticker component goes on the object already stored as the bar's Ticker GameObject.
		Ticker ticker = bar.Ticker.AddComponent<Ticker>();
		ticker.Owner = bar;
		ticker.Prototype = Child<Text>(bar.Ticker, "Label");
		bar.BackButton = Child<Button>(bar.gameObject, "Back").gameObject;
		bar.BackButtonBorder = Child(bar.gameObject, "BackBorder", typeof(RectTransform));
		bar.ShopButton = Child<Button>(bar.gameObject, "Shop").gameObject;
		bar.ShopButtonBorder = Child(bar.gameObject, "ShopBorder", typeof(RectTransform));

		QuestNotification quests = overlay.QuestNotifier = Child<QuestNotification>(root, "QuestNotification");
		quests.Title = Child<Text>(quests.gameObject, "Title");
		quests.Description = Child<Text>(quests.gameObject, "Description");
		quests.ClaimOrCheck = Child<Text>(quests.gameObject, "ClaimOrCheck");
		quests.ClaimParticle = Child(quests.gameObject, "ClaimParticle");
		return overlay;
	}

	public static MainMenuController MainMenu()
	{
		GameObject root = new GameObject("MainMenu", typeof(RectTransform), typeof(Canvas));
		root.SetActive(false);
		MainMenuController menu = root.AddComponent<MainMenuController>();
		menu.GooglePlayGameServicesButtons = Child(root, "GooglePlayGameServices");
		menu.DefaultGameServicesButtons = Child(root, "DefaultGameServices");
		menu.SignInSignOut = Child<Button>(root, "SignIn");
		menu.AwardsButton = Child<Button>(root, "Awards");
		menu.AwardsCount = Child<Text>(menu.AwardsButton.gameObject, "Count");
		menu.TeamPlayLoginTitle = Child<Text>(root, "TeamPlayLoginTitle");
		menu.InboxMessageNotificationIcon = Child(root, "InboxIcon");
		// The background and title objects are not parented to the menu root.
		menu.Background3DContent = new GameObject("Background3DContent");
		menu.Title = new GameObject("Title", typeof(RectTransform), typeof(Canvas)).GetComponent<Canvas>();

		Overlay overlay = Overlay(menu);
		// Only the main menu adds an EventSystem.
		new GameObject("EventSystem", typeof(UnityEngine.EventSystems.EventSystem));
		root.SetActive(true);
		overlay.gameObject.SetActive(true);
		return menu;
	}

	public static ShopController ShopHome()
	{
		GameObject root = new GameObject("ShopHome", typeof(RectTransform), typeof(Canvas));
		root.SetActive(false);
		ShopController shop = root.AddComponent<ShopController>();
		shop.Home = Child(root, "Home", typeof(RectTransform));
		shop.Lures = Child<InventorySelectionController>(root, "Lures");
		shop.Rods = Child<ShopPage>(root, "Rods");
		shop.Line = Child<ShopPage>(root, "Line");
		shop.Funds = Child<ShopPage>(root, "Funds");
		shop.Funds.ItemParent = Child(shop.Funds.gameObject, "Items", typeof(RectTransform)).transform;
		ShopDisplayItem item = shop.Funds.ItemPrefab = Child<ShopDisplayItem>(shop.Funds.gameObject, "Item");
		item.Name = Child<Text>(item.gameObject, "Name");
		item.Description = Child<Text>(item.gameObject, "Description");
		item.Price = Child<Text>(item.gameObject, "Price");
		item.BuyButton = Child<Button>(item.gameObject, "Buy");
		// Kept inactive, since it is used only as the Funds page's ItemPrefab.
		item.gameObject.SetActive(false);
		shop.Other = Child<ShopPage>(root, "Other");
		Overlay overlay = Overlay(shop);
		root.SetActive(true);
		overlay.gameObject.SetActive(true);
		return shop;
	}
}
