/*
 * Checks the data layer directly, without booting the game. It covers how the chapter table groups
 * rows, and that clear counts, stars and daily quest progress survive a round trip through their
 * JSON. It also covers how Net_ST's offline save and load move values.
 */
using System;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class DataTests : Harness
    {
        [Fact]
        public void Rows_sharing_an_id_make_one_chapter_whose_stages_walk_the_rows()
        {
            var chapter = ChapterList.GetChapter(1);

            Assert.Equal(80, ChapterList.GetChapterCount());
            // Chapter 1 has two map rows sharing its id, 100 stages in all. Stages 0 to 49 use the
            // first row and every later one uses the second, even far past the end.
            Assert.Equal(2, chapter.MapData.Count);
            Assert.Equal(100, chapter.AllStageCount);
            Assert.Same(chapter.MapData[0], chapter.GetMapData(49));
            Assert.Same(chapter.MapData[1], chapter.GetMapData(50));
            Assert.Same(chapter.MapData[1], chapter.GetMapData(500));
            Assert.Equal(20, ChapterList.GetChapterByClassType(ChapterClassType.Expert).Count);
        }

        [Fact]
        public void Clear_counts_and_stars_survive_saving_and_loading()
        {
            PlayerInfo.Parse(JSONNode.Parse("{\"version\":\"1\"}"));
            PlayerInfo.SetClearCount(1, 12);
            PlayerInfo.SetClearCount(3, 0);
            StageInfo.SetStarCount(1, 1, 3);
            StageInfo.SetStarCount(1, 4, 2);
            // The JSON is taken first and the values are then changed, so the parse must restore
            // them.
            string chapters = PlayerInfo.ToJsonString(), stars = StageInfo.ToJsonString();

            PlayerInfo.SetClearCount(1, 50);
            StageInfo.SetStarCountFullData(1, "1111");
            PlayerInfo.Parse(JSONNode.Parse(chapters));
            StageInfo.Parse(JSONNode.Parse(stars));

            Assert.Equal(12, PlayerInfo.GetClearCount(1));
            Assert.Equal(12, PlayerInfo.AllClearCount);
            // One digit per stage from stage 1: 3 at stage 1, 2 at stage 4 and zeros between; a
            // stage past the string reads 0.
            Assert.Equal("3002", StageInfo.GetStarCountFullData(1));
            Assert.Equal(2, StageInfo.GetStarCount(1, 4));
            Assert.Equal(0, StageInfo.GetStarCount(1, 9));
        }

        [Fact]
        public void A_daily_quest_cleared_today_waits_until_midnight_and_its_progress_round_trips()
        {
            var quest = DailyQuestInfoList.GetInfo(2);
            DateTime played = new DateTime(2026, 12, 14, 15, 30, 0);
            quest.LastPlayTime = played;
            quest.ClearCount = 4;
            string saved = DailyQuestInfoList.ToJsonString();

            quest.LastPlayTime = DateTime.MinValue;
            quest.ClearCount = 0;
            DailyQuestInfoList.Parse(JSONNode.Parse(saved));

            // CanPlayTime is the midnight after the day played.
            Assert.Equal(new DateTime(2026, 12, 15), quest.CanPlayTime);
            Assert.Equal(4, quest.ClearCount);
            // Quest 1, untouched here, gives one day after DateTime.MinValue.
            Assert.Equal(new DateTime(1, 1, 2), DailyQuestInfoList.GetInfo(1).CanPlayTime);
        }

        [Fact]
        public void Saved_offline_data_comes_back_and_saving_a_total_sets_the_counter()
        {
            var host = new GameObject("host").AddComponent<MapCreator>();
            Net_ST.I.INVEN_GEM = 5;
            // The assertion right after shows the coroutine has run to its end within
            // StartCoroutine.
            host.StartCoroutine(Net_ST.I.OFF_Save(new Dictionary<string, string> { { "gem", "120" }, { "nick", "tester" } }));
            Assert.Equal(120, Net_ST.I.INVEN_GEM);

            var data = new Dictionary<string, string> { { "gem", "0" }, { "nick", "" }, { "hint", "7" } };
            bool loaded = false;
            // OFF_Load overwrites the entries that were saved and keeps the caller's value for
            // hint, which was never saved.
            host.StartCoroutine(Net_ST.I.OFF_Load(data, () => loaded = true));

            Assert.True(loaded);
            Assert.Equal("120", data["gem"]);
            Assert.Equal("tester", data["nick"]);
            Assert.Equal("7", data["hint"]);
        }
    }
}
