/*
 * Calls the game's library-like code directly, as its own callers do: reading older save data at
 * boot, hex grid geometry, CSV tables and translation, popup stacking and the back key, data files
 * overridden from the persistent folder, the HTTP response helpers over loopback, and the
 * GameObject pool. Each fact starts from the fresh state the harness gives it. Facts that need the
 * scenes call Boot. The others build their own GameObjects and step frames only where a coroutine
 * or a destroy has to finish.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;
using SimpleJSON;
using UnityEngine;
using Xunit;
using Dir = GlobalDefine.Direction;

namespace Game.Tests
{
    /// <summary>The library-like parts of the game, called as the game's own callers call them.</summary>
    public class LibraryTests : GameTest
    {
        /// <summary>
        /// Popups call back by method name, here CallBack. Each string they pass is recorded in
        /// order.
        /// </summary>
        sealed class Sender : MonoBehaviour
        {
            public readonly List<string> Heard = new List<string>();

            public void CallBack(string _type) { Heard.Add(_type); }
        }

        //============================================================
        // 진행 정보
        //============================================================
        [Fact]
        public void Progress_saved_by_an_older_version_is_read_at_start()
        {
            // The JSON is written in the older form, without chapter ids:
            // {"ChapterInfo":[{"ClearCount":5},{"ClearCount":3},{"ClearCount":-1}],"AllClearCount":99}.
            // Chapters are matched by position.
            var counts = new[] { 5, 3, -1 };
            Net_ST.I.SAVETEXT("OFF_chapter_info", "{\"ChapterInfo\":[" + string.Join(",", counts.Select(c => "{\"ClearCount\":" + c + "}")) + "],\"AllClearCount\":99}");
            Net_ST.I.SAVETEXT("OFF_stage_info", "{\"StarCount\":[{\"ChapterId\":1,\"CountList\":[{\"Num\":1,\"Val\":3},{\"Num\":3,\"Val\":2}]}]}");
            // The list mixes valid records with a malformed one ("bad") and one with an unknown id
            // (99).
            Net_ST.I.SAVETEXT("OFF_achiev_info", "{\"version\":\"1\",\"AchiInfo\":[{\"Data\":\"7#0#12\"},{\"Data\":\"bad\"},{\"Data\":\"99#1#1\"},{\"Data\":\"8#1#4\"}]}");
            Boot();
            Run(1f);

            // The label shows 8, which is 5 + 3 from the open chapters, and not the stored total
            // of 99.
            Assert.Equal("8/8000", Label("m_stage_now"));
            Assert.Equal(3, PlayerInfo.GetClearCount(2));
            Assert.Equal(-1, PlayerInfo.GetClearCount(3));
            // Chapters the older data has no entry for stay locked.
            Assert.Equal(-1, PlayerInfo.GetClearCount(4));
            // Chapter 1 stars read as one digit per stage: stage 1 has 3, stage 2 has no entry and
            // gives 0, stage 3 has 2, so "302".
            Assert.Equal("302", StageInfo.GetStarCountFullData(1));
            string achievements = ScriptPopupAchievement.ToJsonString();
            // The malformed and unknown records are dropped, so the two valid ones end up next to
            // each other.
            Assert.Contains("\"7#0#12\"},{\"Data\":\"8#1#4\"", achievements);
            Assert.DoesNotContain("99#", achievements);
            Assert.Equal(1, ScriptPopupAchievement.GetClearCount());

            // Saved again, only the open chapters are written, with their ids.
            var saved = JSONNode.Parse(PlayerInfo.ToJsonString())["ChapterInfo"];
            // Chapter ids are read as strings from the newly written JSON, in whatever order it
            // lists them.
            var ids = Enumerable.Range(0, saved.Count).Select(i => saved[i]["Id"].Value).ToList();
            Assert.Equal("5", saved[ids.IndexOf("1")]["Count"].Value);
            // Chapter 3, stored with -1, is left out of what is saved.
            Assert.DoesNotContain("3", ids);
        }

        //============================================================
        // 육각 격자
        //============================================================
        static readonly Dir[] Around = { Dir.Up, Dir.RightUp, Dir.RightDown, Dir.Down, Dir.LeftDown, Dir.LeftUp };

        static PositionData Step(int x, int y, Dir d)
        {
            // The move works on the copied parameters, so the caller's coordinates are not
            // changed.
            GlobalDefine.MakePosToDirection(ref x, ref y, d);
            return new PositionData(x, y);
        }

        [Fact]
        public void Each_neighbour_is_drawn_one_cell_away_in_its_direction_on_even_and_odd_columns()
        {
            var piece = new GameObject("piece").AddComponent<BlockController>();
            piece.InitializeController(new GameObject("cell").AddComponent<HexaBlock>().gameObject, BlockController.ControllerType.BottomListBlock_Enable, GlobalDefine.BlockColor.Color_1);
            // Neighbouring cell centres are expected to lie one full cell apart, twice the half
            // range.
            float cell = 2 * BlockController.HalfOfRangeIn_Field;
            // Columns 0 to 3 include two even and two odd columns, whose neighbour offsets differ
            // on a hex grid.
            for (int x = 0; x < 4; x++)
            {
                Vector3 centre = piece.CreateBlockAt(x, 2).transform.localPosition;
                for (int i = 0; i < Around.Length; i++)
                {
                    PositionData next = Step(x, 2, Around[i]);
                    Vector3 offset = piece.CreateBlockAt(next.x, next.y).transform.localPosition - centre;
                    // Around runs clockwise in 60 degree steps from Up. For i = 1 (RightUp) the
                    // offset is about (0.866, 0.5) times the cell size, checked to 2 decimals.
                    double angle = System.Math.PI / 3 * i;
                    Assert.Equal(cell * System.Math.Sin(angle), offset.x, 2);
                    Assert.Equal(cell * System.Math.Cos(angle), offset.y, 2);
                }
            }
        }

        [Fact]
        public void Pieces_keep_their_shape_in_the_tray_and_never_touch_there()
        {
            var creator = new GameObject("MapCreator").AddComponent<MapCreator>();
            MapData map = null;
            // The map is built by a coroutine whose callback stores the result. Frames are stepped
            // until that callback has run.
            creator.StartCoroutine(creator.CreateMapByData(ChapterList.GetChapter(61).GetMapData(76), 77, m => map = m));
            StepUntil(() => map != null);
            // The tray plate holds a piece id in each cell it covers and 0 in each empty cell.
            int[,] plate = map.MapBottomPiecePlateInfo;
            foreach (int id in map.GetPieceIdList())
            {
                var inPlate = new List<PositionData>();
                for (int x = 0; x < plate.GetLength(0); x++)
                    for (int y = 0; y < plate.GetLength(1); y++)
                        if (plate[x, y] == id) inPlate.Add(new PositionData(x, y));
                // A moved copy of a shape has the same neighbour counts, so a mismatch shows the
                // tray changed the shape.
                Assert.Equal(Links(map.GetPieceInfo(id).PositionList), Links(inPlate));
                foreach (var p in inPlate)
                    foreach (var d in Around)
                    {
                        PositionData n = Step(p.x, p.y, d);
                        // Neighbours outside the plate are skipped. Any inside it must be empty or
                        // belong to the same piece, so two pieces never touch.
                        if (n.x >= 0 && n.y >= 0 && n.x < plate.GetLength(0) && n.y < plate.GetLength(1))
                            Assert.Contains(plate[n.x, n.y], new[] { 0, id });
                    }
            }
        }

        /// <summary>How many cells of the shape have a neighbour of the shape in each direction.</summary>
        static int[] Links(List<PositionData> cells)
        {
            // For each of the six directions, counts the cells whose neighbour in that direction
            // is also in the list.
            return Around.Select(d => cells.Count(c => cells.Any(o => o.Equals(Step(c.x, c.y, d))))).ToArray();
        }

        //============================================================
        // 테이블, 번역
        //============================================================
        [Fact]
        public void Tables_find_rows_by_key_even_across_line_breaks_and_texts_are_translated()
        {
            string file = Path.Combine(Application.streamingAssetsPath, "table", "tools_test.u8csv");
            // The header is row 0. The quoted key spans a line break, the quoted text holds a
            // comma, and the key "plain" appears twice.
            File.WriteAllText(file, "key,num,text\r\n\"two\r\nlines\",7,second\r\nplain,12,\"a,b\"\r\nplain,13,dup\r\n");
            try
            {
                // A key written with \n or with \r\n finds row 1, but one with a space does not.
                Assert.Equal(1, IXVIRO.I.Table_FindRow("tools_test", 0, "two\nlines"));
                Assert.Equal(1, IXVIRO.I.Table_FindRow("tools_test", 0, "two\r\nlines"));
                // For a repeated key the first matching row, 2, is returned.
                Assert.Equal(2, IXVIRO.I.Table_FindRow("tools_test", 0, "plain"));
                Assert.Equal(-1, IXVIRO.I.Table_FindRow("tools_test", 0, "two lines"));
                // Arguments are column then row, so column 1 of row 3 gives 13 and column 2 of row
                // 2 gives "a,b".
                Assert.Equal(13, IXVIRO.I.Table_Num("tools_test", 1, 3));
                Assert.Equal("a,b", IXVIRO.I.Table_Text("tools_test", 2, 2));
                // Keying rows by column 1 maps "13" to row 3. Column 0 holds "plain" twice, so
                // building its key throws.
                Assert.Equal(3, IXVIRO.I.Table_Make_RowKey("tools_test", 1)["13"]);
                Assert.Throws<System.ArgumentException>(() => IXVIRO.I.Table_Make_RowKey("tools_test", 0));
            }
            finally
            {
                // The table file is removed even when an assertion fails, so it cannot affect
                // later runs.
                File.Delete(file);
            }

            // A known phrase is translated, and an unknown one comes back unchanged.
            Assert.Equal("Chapter", IXVIRO.I.Trans("챕터"));
            Assert.Equal("없는 말", IXVIRO.I.Trans("없는 말"));
            Net_ST.I.m_LANG = "zh";
            IXVIRO.I.Lang_X = -1;
            Assert.Equal("Chapter", IXVIRO.I.Trans("챕터"));
        }

        //============================================================
        // 팝업, 뒤로 가기
        //============================================================
        [Fact]
        public void Popups_sit_above_their_parent_and_answer_their_sender()
        {
            var main = Boot();
            var sender = main.gameObject.AddComponent<Sender>();
            Transform parent = main.m_PopupParent.transform;
            int depth = parent.GetComponent<UIPanel>().depth;

            var question = IXVIRO.I.PopupYesNo(sender, parent, "T", "Q", "CallBack", "ok_yes", "CallBack", "ok_no");
            // The popup's panel sits 10 depths above its parent and one z unit in front of it.
            Assert.Equal(depth + 10, question.GetComponent<UIPanel>().depth);
            Assert.Equal(parent.localPosition.z - 1, question.transform.localPosition.z);
            Run(1f);
            // The notice opens last, so it is the newest popup.
            var notice = IXVIRO.I.PopupOk(sender, parent, "T", "N", "CallBack", "ok_notice");
            Run(1f);
            // Back goes to the newest popup only: a notice answers OK, a question Cancel.
            Back();
            // Each Back closes only the newest popup, first the notice and then the question.
            // Their destroyed objects then compare equal to null.
            Back();
            Assert.Equal(new[] { "ok_notice", "ok_no" }, sender.Heard);
            Assert.True(question == null && notice == null);

            bool done = false;
            // This overload runs the given delegate on OK instead of a named callback.
            var ok = IXVIRO.I.PopupOk(sender, parent, "T", "N", new EventDelegate(() => done = true)).GetComponent<ScriptPopupOk>();
            // The text popup answers its sender with its own argument, a bar, and the text with
            // its line break removed.
            var text = IXVIRO.I.PopupText(sender, parent, "CallBack", "ok_name", "T", "a\nb", "", false);
            Run(1f);
            text.GetComponent<ScriptPopupText>().Button_OK();
            ok.Button_OK();
            Run(1f);
            Assert.True(done);
            Assert.Equal("ok_name|ab", sender.Heard.Last());

            // This popup's depth is 100, not one taken from its parent.
            Assert.Equal(100, IXVIRO.I.PopupGotoMain(sender, parent, "T", "G", "CallBack", "ok_main").GetComponent<UIPanel>().depth);
        }

        //============================================================
        // 파일
        //============================================================
        [Fact]
        public void A_data_file_in_the_persistent_folder_wins_over_the_shipped_one()
        {
            string shipped = Resources.Load<TextAsset>("GameData/Roulette").text;
            // The file is written to the persistent GameData folder with the first reward changed
            // from 1 to 4.
            FileIOManager.WriteTextFile("Roulette", ".json", shipped.Replace("\"Reward\":1,", "\"Reward\":4,"));
            Assert.Equal(File.ReadAllText(Path.Combine(PersistentPath, "GameData", "Roulette.json")), FileIOManager.ReadTextFile("Roulette", ".json"));
            // With no persistent file the shipped resource is read, and with neither, null.
            Assert.Equal(Resources.Load<TextAsset>("GameData/QuestGame").text, FileIOManager.ReadTextFile("QuestGame", ".json"));
            Assert.Null(FileIOManager.ReadTextFile("Nothing", ".json"));

            var main = Boot();
            IXVIRO.I.PopupRoulette(main, main.m_PopupParent.transform);
            // The roulette popup shows the overridden first reward.
            Assert.Equal(new[] { "4", "2", "3", "5", "7", "10" }, Enumerable.Range(0, 6).Select(i => Label("m_RewardList" + i)));
        }

        //============================================================
        // HTTP 응답, 요청
        //============================================================
        [Fact]
        public async Task Requests_are_read_and_answered_over_loopback()
        {
            // A listener on port 0 is given a free port, which is noted and released for the
            // HttpListener to use.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            string url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            string file = Path.Combine(Application.persistentDataPath, "big.bin");
            // The bytes follow a varying pattern, so any lost or reordered chunk fails the
            // comparison.
            byte[] big = Enumerable.Range(0, 150000).Select(i => (byte)(i * 7)).ToArray();
            File.WriteAllBytes(file, big);

            using var listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            var paths = new List<string>();
            // The server handles exactly four requests, in the order the client sends them.
            var serving = Task.Run(async () =>
            {
                for (int i = 0; i < 4; i++)
                {
                    var request = new CUDLR.RequestContext(await listener.GetContextAsync());
                    paths.Add(request.path);
                    // "héllo" is 6 bytes in UTF-8, because é takes two bytes. This is the content
                    // length checked below.
                    if (i == 0) request.Response.WriteString("héllo", "text/html");
                    // As an attachment, the file goes out under its own name, big.bin, not the
                    // name in the request.
                    if (i == 1) request.Response.WriteFile(file, "application/octet-stream", true);
                    if (i == 2) request.Response.WriteBytes(new byte[] { 1, 2, 3 });
                    // An empty string still gives status 200 with an empty body.
                    if (i == 3) request.Response.WriteString("");
                    request.Response.Close();
                }
            });
            using var client = new HttpClient();
            var page = await client.GetAsync(url);
            Assert.Equal("héllo", await page.Content.ReadAsStringAsync());
            Assert.Equal("text/html", page.Content.Headers.ContentType.MediaType);
            Assert.Equal(6, page.Content.Headers.ContentLength);
            var download = await client.GetAsync(url + "files/a%20b.bin");
            Assert.Equal(big, await download.Content.ReadAsByteArrayAsync());
            Assert.Equal("attachment; filename=big.bin", download.Content.Headers.GetValues("Content-disposition").Single());
            Assert.Equal(new byte[] { 1, 2, 3 }, await client.GetByteArrayAsync(url + "raw"));
            var empty = await client.GetAsync(url + "empty");
            Assert.Equal(HttpStatusCode.OK, empty.StatusCode);
            Assert.Empty(await empty.Content.ReadAsByteArrayAsync());
            // Awaiting the server surfaces its exceptions and makes sure the list of paths is
            // complete before it is read.
            await serving;
            // A bare "/" is reported as "/index.html", and "%20" is decoded to a space.
            Assert.Equal(new[] { "/index.html", "/files/a b.bin", "/raw", "/empty" }, paths);
        }

        //============================================================
        // 오브젝트 풀
        //============================================================
        [Fact]
        public void The_pool_grows_one_at_a_time_and_reuses_what_it_holds()
        {
            var parent = new GameObject("parent").transform;
            var pool = new GameObjectPool();
            pool.Initialize(new GameObject("template").AddComponent<HexaBlock>().gameObject, parent);
            // The first object is made by asking for index 0.
            GameObject first = pool.GetDirectComponent<HexaBlock>(0).gameObject;
            // Index 2 is beyond the next free slot, so nothing is created and null is returned.
            Assert.Null(pool.Get(2));
            Assert.NotSame(first, pool.Get(1));
            Assert.Same(first, pool.Get(0));
            Assert.Equal(2, parent.childCount);
            // Disabling keeps the objects in the pool but leaves none active.
            pool.DisableAllObjects();
            Assert.Equal(0, pool.ActiveCount());
            pool.Clear();
            // Clear destroys the objects, and Unity removes destroyed objects only after the
            // frame, so time is run before counting.
            Run(0.1f);
            Assert.Equal(0, pool.Count() + parent.childCount);
        }
    }
}
