/*
 * Drives a map-preview screen: popups pick a chapter class and chapter, a text input picks a
 * stage, and the selected stage's map data is built by the map creator and drawn as block
 * controllers. Selection runs in order class, then name, then stage, each handler clearing what
 * depends on it. The completion callback resets the view, reuses or instantiates block
 * controllers, writes a stats summary and fills the bottom piece plate, while button handlers pan,
 * zoom and step the stage number.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System.Text;

public class TestMapCreate : MonoBehaviour
{
	[SerializeField]
	MapCreator m_mapCreator = null;
	[SerializeField]
	UIPopupList m_ClassSelectList = null;
	[SerializeField]
	UIPopupList m_NameSelectList = null;
	[SerializeField]
	UIInput m_StageSelectInput = null;

	[SerializeField]
	Transform m_ControllerParent = null;
	[SerializeField]
	GameObject m_BlockControllerPrefab = null;
	[SerializeField]
	GameObject m_BlockPrefab = null;
	[SerializeField]
	BlockController m_BottomPiecePlateController = null;

	[SerializeField]
	UILabel m_InfoText = null;

	List<ChapterList.Chapter> m_selectionList = null;
	ChapterList.Chapter m_targetSelection = null;

	Vector2 movePosition = Vector2.zero;
	Vector2 m_orignalPos = Vector2.zero;
	Vector2 m_orignalScale = Vector2.one;
	bool isMovingMap = false;

	void Start()
	{
		m_ClassSelectList.items.Clear ();

		var chapterKeys = ChapterList.GetChapterIdList ();
		foreach (var each in chapterKeys)
		{
			var data = ChapterList.GetChapter (each);
			// Adds each chapter class string once, however many chapters share it.
			if (!m_ClassSelectList.items.Contains (ChapterList.ChapterClassToString (data.ChapterClass)))
			{
				m_ClassSelectList.AddItem (ChapterList.ChapterClassToString (data.ChapterClass));
			}
		}
		m_NameSelectList.items.Clear ();
		m_StageSelectInput.value = string.Empty;

		// Saved so each newly built map starts from the original view.
		m_orignalPos = m_ControllerParent.position;
		m_orignalScale = m_ControllerParent.localScale;
		m_BottomPiecePlateController.InitializeController (m_BlockPrefab, BlockController.ControllerType.BottomListBlock_Enable, GlobalDefine.BlockColor.None);
	}

	void Update()
	{
		if (isMovingMap)
		{
			// Adds the mouse movement since the last frame, so the map follows the cursor; a
			// 5-pixel move right raises localPosition.x by 5.
			m_ControllerParent.localPosition -= (Vector3)(movePosition - (Vector2)Input.mousePosition);
			movePosition = Input.mousePosition;
		}
	}


	public void ChangedClass()
	{
		// UIPopupList.current is the popup that raised this callback; picking a class rebuilds the
		// name list and clears the stage.
		m_selectionList = ChapterList.GetChapterByClassType (ChapterList.StringToChapterClass (UIPopupList.current.value));

		m_NameSelectList.items.Clear ();
		foreach (var each in m_selectionList)
		{
			m_NameSelectList.AddItem (each.ChapterName);
		}
		m_StageSelectInput.value = string.Empty;
	}

	public void ChangedName()
	{
		if (m_selectionList == null)
		{
			return;
		}

		// Takes the first chapter in the class whose name matches; on no match m_targetSelection
		// becomes null, so ChangedStage does nothing.
		m_targetSelection = m_selectionList.FirstOrDefault (data => data.ChapterName.Equals (UIPopupList.current.value));

		if (m_targetSelection == null)
		{
			Debug.Log ("There arent any Stages.");
			return;
		}

		m_StageSelectInput.value = string.Empty;
	}

	public void ChangedStage()
	{
		if (m_targetSelection == null)
		{
			return;
		}

		if (string.IsNullOrEmpty(m_StageSelectInput.value))
		{
			return;
		}

		// int.Parse throws on non-numeric input; the map is built in a coroutine and drawn in the
		// callback below.
		StartCoroutine (
			m_mapCreator.CreateMapByData (
				m_targetSelection.GetMapData(int.Parse(m_StageSelectInput.value)),
				int.Parse (m_StageSelectInput.value),
				(result) => {

					Debug.Log ("Map Create Completed!");

					// Restores the saved view so pan and zoom from the previous map do not carry
					// over.
					m_ControllerParent.position = m_orignalPos;
					m_ControllerParent.localScale = m_orignalScale;

					var posCache = result.GetPosListWithOutTarget((int)MapData.MapBlockType.Empty);
					int maxCreateCount = 0;

					maxCreateCount = m_ControllerParent.childCount;
					// Hides every existing controller first, so ones left over from a larger map
					// stay hidden.
					for (int i = 0; i < maxCreateCount; i++)
					{
						m_ControllerParent.GetChild(i).gameObject.SetActive(false);
					}

					maxCreateCount = 0;
					foreach (var each in posCache)
					{
						int data = result.GetAt(each.x, each.y, GlobalDefine.Direction.This);

						// Reuses controllers by index and instantiates only when the pool runs
						// short: 5 children and 8 positions instantiate 3 more.
						if (m_ControllerParent.childCount <= maxCreateCount)
						{
							var obj = Instantiate(m_BlockControllerPrefab, m_ControllerParent, false);
							obj.GetComponent<BlockController>().InitializeController(m_BlockPrefab, BlockController.ControllerType.NormalBlock, GlobalDefine.BlockColor.None);
						}
						var block = m_ControllerParent.GetChild(maxCreateCount).GetComponent<BlockController>();
						// Cells holding a piece take that piece's color; every other listed cell
						// is drawn as a blocked block.
						if (result.CheckDirectionIsType(each.x, each.y, GlobalDefine.Direction.This, (int)MapData.MapBlockType.AnyPieceBlocks) == MapData.CheckReturnType.Checked)
						{
							block.ChangeColor(result.GetPieceInfo(data).PieceColor);
						} else
						{
							block.ChangeColor(GlobalDefine.BlockColor.Blocked_Block);
						}
						// Clears the controller's previous blocks before placing this one at the
						// cell, centered on the map center.
						block.MakeAllBlocksInactive();
						block.CreateBlockAt(each.x, each.y,
							result.MapCenterX, result.MapCenterY, GlobalDefine.BlockColor.None);
						block.gameObject.SetActive(true);
						maxCreateCount++;
					}

					StringBuilder sb = new StringBuilder ();
					List<PositionData> posList = new List<PositionData>();

					sb.Append ("CreateType : ");
					sb.AppendLine (result.MapCreateType.ToString ());

					sb.Append ("Size : ");
					sb.Append (result.MapWidth);
					sb.Append (" × ");
					sb.AppendLine (result.MapHeight.ToString ());

					sb.Append ("CenterHeight : ");
					sb.AppendLine (result.MapCenterSize.ToString ());

					posList = result.GetPosListWithOutTarget((int)MapData.MapBlockType.Empty);
					sb.Append ("AllBlockCount : ");
					sb.AppendLine (posList.Count.ToString ());

					sb.Append ("HasFakePiece : ");
					sb.AppendLine (result.HasFakePiece.ToString ());

					sb.Append ("AllPieceCount : ");
					sb.AppendLine (result.GetPieceIdList().Count.ToString());

					m_InfoText.text = sb.ToString ();

					m_BottomPiecePlateController.MakeAllBlocksInactive ();
					// Each nonzero cell value is looked up with GetPieceInfo for its color and
					// placed around the array's midpoint; a 4×3 array centers at (2, 1.5).
					int[,] posData = result.MapBottomPiecePlateInfo;
					int xLimit = posData.GetLength (0);
					int yLimit = posData.GetLength (1);
					for (int y = 0; y < yLimit; ++y)
					{
						for (int x = 0; x < xLimit; ++x)
						{
							if (posData [x, y] != 0)
							{
								m_BottomPiecePlateController.CreateBlockAt (
									x,
									y,
									xLimit * 0.5f,
									yLimit * 0.5f,
									result.GetPieceInfo (posData [x, y]).PieceColor);
							}
						}
					}
				})
		);
	}

	public void MoveMapStart()
	{
		movePosition = Input.mousePosition;
		isMovingMap = true;
	}

	public void MoveMapEnd()
	{
		isMovingMap = false;
	}

	public void ZoomPlus()
	{
		m_ControllerParent.localScale += Vector3.one * 0.1f;
	}

	public void ZoomMinus()
	{
		m_ControllerParent.localScale += Vector3.one * -0.1f;
	}

	public void StagePlus()
	{
		if (m_targetSelection == null)
		{
			return;
		}

		if (string.IsNullOrEmpty(m_StageSelectInput.value))
		{
			return;
		}

		// Steps the number in the input and rebuilds, so "3" becomes "4" and stage 4 is drawn.
		m_StageSelectInput.value = (int.Parse(m_StageSelectInput.value) + 1).ToString ();
		ChangedStage ();
	}

	public void StageMinus()
	{
		if (m_targetSelection == null)
		{
			return;
		}

		if (string.IsNullOrEmpty(m_StageSelectInput.value))
		{
			return;
		}

		m_StageSelectInput.value = (int.Parse(m_StageSelectInput.value) - 1).ToString ();
		ChangedStage ();
	}
}
