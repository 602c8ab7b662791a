/*
 * Drives the star shop popup through the game's own buttons and checks its labels, the device
 * store and a test game server. Each test boots the game, opens the shop with Tap, and reads
 * results through Label, The, Stored and ServerGem, while Back closes whichever popup is on top.
 * Purchases fail until G.Store.AnswerPaidForTest(true) is set, and the publisher environment
 * variable decides whether the pin pay route opens. Restart is used to show that star and hint
 * counts persist on the device. Dispose resets the variable and the language so the next test
 * starts from English.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>The star shop, played from the main menu.</summary>
    public class ShopTests : GameTest
    {
        static ScriptPopupShopLite Shop()
        {
            // Null while the shop popup is closed, which lets the tests assert that Back really
            // closed it.
            return The<ScriptPopupShopLite>();
        }

        static GameObject Row(string name)
        {
            // Takes the last object with the name instead of demanding a single match, since
            // several objects can share a name.
            return UnityEngine.Object.FindObjectsOfType<GameObject>().Last(g => g.name == name);
        }

        static string Stored(string key)
        {
            // Device values sit under an "OFF_" prefix, and the null default lets a test assert
            // that nothing was ever stored for the key.
            return Net_ST.I.LOADTEXT("OFF_" + key, null);
        }

        int ServerGem()
        {
            // The account is found by the login uid the device saved, so this needs a boot that
            // logged in to the test server.
            string uid = Net_ST.I.LOADTEXT("LOGIN_UID", string.Empty);
            return GameServer.Inspect(s => s.Accounts[uid].GetInt("gem"));
        }

        void SetServerGem(int gem)
        {
            string uid = Net_ST.I.LOADTEXT("LOGIN_UID", string.Empty);
            // The assignment expression yields the string, which gives the lambda a value for
            // Inspect to return; the gem count is kept as text in the account's values.
            GameServer.Inspect(s => s.Accounts[uid].Values["gem"] = gem.ToString());
        }

        /// <summary>A new process on a device set to the language: Net_ST reads it when made.</summary>
        void Language(SystemLanguage language)
        {
            Application.systemLanguage = language;
            NewProcess();
        }

        public override void Dispose()
        {
            // The environment variable outlives the test, so it is cleared here; the language is
            // switched back only when a test changed it, because that starts a new process.
            Environment.SetEnvironmentVariable("G_PUBLISHER", null);
            if (Application.systemLanguage != SystemLanguage.English) Language(SystemLanguage.English);
            base.Dispose();
        }

        [Fact]
        public void The_shop_opens_from_the_main_menu_the_selection_and_the_game_and_closes_with_back()
        {
            Boot();
            Tap<SceneMain>(m => m.Show_Shop());
            // A new account starts with zero stars and zero hints.
            Assert.Equal("0", Label("m_Label_Gem"));
            Assert.Equal("0", Label("m_Label_Hint_Count"));
            Back();
            Assert.Null(Shop());

            // Second route, from the selection screen's shop button.
            Tap<SceneMain>(m => m.Show_Tutorial());
            Tap<MainSceneManager>(m => m.OpenShopClicked());
            Assert.NotNull(Shop());
            Back();
            Assert.Null(Shop());

            // 힌트가 없으면 힌트 버튼이 상점을 연다; 백 키는 상점만 닫는다
            UnityEngine.Object.FindObjectsOfType<ChapterButton>()[0].ChapterButtonClick();
            Run(1f);
            UnityEngine.Object.FindObjectsOfType<StageButton>()[0].OnClicked();
            // Waits until the stage's manager exists, no scene is loading and the eye-catch popup
            // is gone, so the hint tap reaches the stage.
            StepUntil(() => GameManager.GetInstance != null && !SceneController.IsLoading && The<ScriptPopupEyeCatch>() == null);
            Tap<GameManager>(g => g.GetHint());
            Assert.NotNull(Shop());
            Back();
            Assert.Null(Shop());
            Assert.Null(The<ScriptPopupExit>());
        }

        [Fact]
        public void Money_purchases_answered_unpaid_fail_and_add_nothing()
        {
            // Set before Boot; no paid answer is configured, so the store answers every request as
            // unpaid.
            Environment.SetEnvironmentVariable("G_PUBLISHER", "Beltenexmolpay");
            Boot();
            Tap<SceneMain>(m => m.Show_Shop());
            Tap<ScriptPopupShopLite>(s => s.ShopDetail_BuyStar_0());
            // The star pack shows the English failure text, while restore and the pin pay route
            // show a Korean one.
            Assert.Equal("Failed", Label("m_textLabel"));
            Back();
            Tap<ScriptPopupShopLite>(s => s.ShopDetail_Cash_Remove_AD());
            // Removing ads opens no OK popup, so no Back follows it.
            Assert.Null(The<ScriptPopupOk>());
            Tap<ScriptPopupShopLite>(s => s.Show_Restore());
            Assert.Equal("실패", Label("m_textLabel"));
            Back();
            Tap<ScriptPopupShopLite>(s => s.Shop_Mol_PinPay());
            Assert.Equal("실패", Label("m_textLabel"));
            Back();

            // Nothing was credited: the label stays 0 and no gem value was written to the device.
            Assert.Equal("0", Label("m_Label_Gem"));
            Assert.Null(Stored("gem"));
        }

        [Fact]
        public void Paid_star_packs_add_their_stars_and_keep_them_across_starts()
        {
            Boot();
            // From here on every store request is answered as paid.
            G.Store.AnswerPaidForTest(true);
            Tap<SceneMain>(m => m.Show_Shop());
            Tap<ScriptPopupShopLite>(s => s.ShopDetail_BuyStar_0());
            Assert.Equal("Purchase complete", Label("m_textLabel"));
            Back();
            Tap<ScriptPopupShopLite>(s => s.ShopDetail_BuyStar_1());
            Back();
            Tap<ScriptPopupShopLite>(s => s.ShopDetail_BuyStar_2());
            Back();
            Tap<ScriptPopupShopLite>(s => s.ShopDetail_Cash_Buy_Gem_Test());
            Back();
            // The three star packs and the test gem purchase together add 1850 stars to the
            // starting 0.
            Assert.Equal("1850", Label("m_Label_Gem"));

            // MolPay 는 그 퍼블리셔 빌드에서만 : 결제된 금액만큼 별
            Tap<ScriptPopupShopLite>(s => s.Shop_Mol_PinPay());
            // Without the publisher variable this tap opens no popup at all.
            Assert.Null(The<ScriptPopupOk>());
            Environment.SetEnvironmentVariable("G_PUBLISHER", "Beltenexmolpay");
            Tap<ScriptPopupShopLite>(s => s.Shop_Mol_PinPay());
            // With the variable set, the popup shows the paid amount, 100, which is added as
            // stars.
            Assert.Equal("100", Label("m_textLabel"));
            Back();
            Tap<ScriptPopupShopLite>(s => s.Show_Restore());
            Assert.Equal("성공", Label("m_textLabel"));
            Back();

            Restart();
            Tap<SceneMain>(m => m.Show_Shop());
            // Read back from the device after a restart: 1850 from the packs plus 100 from pin pay
            // gives 1950, so the successful restore added nothing.
            Assert.Equal("1950", Label("m_Label_Gem"));
        }

        [Fact]
        public void Hint_packs_trade_stars_for_hints_after_yes_and_refuse_when_stars_are_short()
        {
            Boot();
            Tap<SceneMain>(m => m.Show_Shop());
            Tap<ScriptPopupShopLite>(s => s.Shop_BuyHint_3());
            // A new account has no stars, so the pack is refused at once, with no confirmation
            // popup.
            Assert.Equal("Not enough stars", Label("m_textLabel"));
            Back();

            G.Store.AnswerPaidForTest(true);
            Tap<ScriptPopupShopLite>(s => s.ShopDetail_BuyStar_1());
            Back();
            Tap<ScriptPopupShopLite>(s => s.ShopDetail_BuyStar_2());
            Back();
            Tap<ScriptPopupShopLite>(s => s.Shop_BuyHint_2());
            // Hint packs ask for confirmation first, and only OK spends the stars.
            Tap<ScriptPopupOk>(p => p.Button_OK());
            Assert.Equal("Purchase complete", Label("m_textLabel"));
            Back();
            // After BuyStar_1, BuyStar_2 and one Shop_BuyHint_2, 150 stars and 55 hints remain.
            Assert.Equal(new[] { "150", "55" }, new[] { Label("m_Label_Gem"), Label("m_Label_Hint_Count") });

            Tap<ScriptPopupShopLite>(s => s.Shop_BuyHint_3());
            Tap<ScriptPopupOk>(p => p.Button_CANCEL());
            // Cancel leaves the stars untouched at 150.
            Assert.Equal(150, Net_ST.I.INVEN_GEM);
            Tap<ScriptPopupShopLite>(s => s.Shop_BuyHint_3());
            // This time OK spends 100 stars for 10 hints, leaving 50 stars and 65 hints, as the
            // check after the restart shows.
            Tap<ScriptPopupOk>(p => p.Button_OK());
            Back();
            Tap<ScriptPopupShopLite>(s => s.Shop_BuyHint_1());
            // With only 50 stars left, Shop_BuyHint_1 is refused.
            Assert.Equal("Not enough stars", Label("m_textLabel"));
            Back();

            Restart();
            Tap<SceneMain>(m => m.Show_Shop());
            Assert.Equal(new[] { "50", "65" }, new[] { Label("m_Label_Gem"), Label("m_Label_Hint_Count") });
        }

        [Fact]
        public void The_rewarded_video_and_the_offer_wall_add_their_stars_on_the_server_and_the_device()
        {
            // Boots with the true flag, the form used by the tests that read the game server's
            // account.
            Boot(true);
            Tap<SceneMain>(m => m.Show_Shop());
            Tap<ScriptPopupShopLite>(s => s.Show_VideoAd());
            // The video reward is 10 stars, shown in the reward popup and credited both on the
            // server and in the label.
            Assert.Equal("10", Label("m_rewardStarText"));
            Back();
            Assert.Equal(10, ServerGem());
            Assert.Equal("10", Label("m_Label_Gem"));
            // The reward also records progress in the achievement info saved on the device.
            Assert.Contains("\"8#0#1\"", Stored("achiev_info"));

            Tap<ScriptPopupShopLite>(s => s.Show_Tapjoy());
            // The offer wall popup shows the manager's offer balance; the count then moves from 10
            // to 30, so that balance is 20 stars.
            Assert.Equal(G.TapjoyManager.OfferBalance.ToString(), Label("m_rewardStarText"));
            Back();
            Assert.Equal(30, ServerGem());
            Assert.Equal("30", Label("m_Label_Gem"));
            // Here the gem count is also checked in device storage.
            Assert.Equal("30", Stored("gem"));

            // 닫힌 상점은 오퍼월 보상을 더 받지 않는다
            Back();
            Assert.Null(Shop());
            G.EventSystem.Raise(new OnSpendTapjoyCurrency { Balance = 25 });
            // The short Run gives any handler of the event time to act before the server count is
            // checked again.
            Run(1f);
            Assert.Equal(30, ServerGem());
        }

        [Fact]
        public void The_server_items_and_packages_are_listed_an_item_bought_and_a_package_detailed()
        {
            Boot(true);
            // 60 server stars pay for one 50-star hint item but not for a second.
            SetServerGem(60);
            Tap<SceneMain>(m => m.Show_Shop());
            // Package names can appear on more than one label, so repeats are removed before
            // comparing.
            Assert.Equal(new[] { "Starter Pack", "Hint Bundle" }, Labels("Label_상품이름").Distinct());
            Assert.Equal(new[] { "힌트", "상자" }, Labels("Label_아이템이름"));
            Assert.Equal("30%", Labels("Label_퍼센트")[0]);

            // ShopDetail on an item row asks for confirmation before buying.
            Tap<ScriptPopupShopLite>(s => s.ShopDetail(Row("Item_힌트")));
            Assert.Equal("힌트 상품을\n구매 하시겠습니까?", Label("m_textLabel"));
            Tap<ScriptPopupOk>(p => p.Button_OK());
            // The purchase lowers the server count from 60 to 10, and the owned-count label shows
            // 1.
            Assert.Equal(10, ServerGem());
            Assert.Equal("10", Label("m_Label_Gem"));
            Assert.Equal("1", Label("Label_개수"));
            Tap<ScriptPopupShopLite>(s => s.ShopDetail(Row("Item_힌트")));
            Tap<ScriptPopupOk>(p => p.Button_OK());
            // With 10 stars left, the message starts with the server's error code.
            Assert.StartsWith("not_enough_gem", Label("m_textLabel"));
            Back();

            // A package opens a detail popup with its contents on separate lines and its star
            // price, and buys nothing.
            Tap<ScriptPopupShopLite>(s => s.ShopDetail_Pakage(Row("Item_pak_1")));
            Assert.Equal("Starter Pack", Label("m_titleLabel"));
            Assert.Equal("힌트 x10\r\n상자 x1", Label("m_textLabel"));
            Assert.Equal("별 300", Label("Label_금액"));
        }

        [Fact]
        public void Star_pack_prices_show_won_in_the_first_language_column_and_dollars_otherwise()
        {
            Boot();
            Tap<SceneMain>(m => m.Show_Shop());
            // In English the three packs show dollar prices, in label order.
            Assert.Equal(new[] { "$ 9.99", "$ 4.99", "$ 0.99" }, Labels("Label_가격"));

            // Language starts a new process, so the policy flag is saved there and Boot runs
            // again.
            Language(SystemLanguage.Korean);
            Net_ST.I.SAVETEXT("MAINMENU_POLICY", "true");
            Boot();
            Tap<SceneMain>(m => m.Show_Shop());
            // In Korean the same packs show won prices.
            Assert.Equal(new[] { "12,000원", "5,500원", "1,200원" }, Labels("Label_가격"));
        }
    }
}
