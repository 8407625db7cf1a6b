/*
 * Shows a long data list in a ScrollRect through a small, fixed pool of cell RectTransforms. As
 * the content scrolls, whole rows of cells are moved from one end of the pool to the other and
 * refilled through the abstract CreateCellFunc. The TopCube and BottomCube layout elements are
 * resized to stand in for the rows that are not built, so the scroll length stays close to that of
 * the full list. A subclass calls InitUILoop or AddLoop first, then BaseUpdate every frame;
 * BaseUpdate runs the automatic roll and then the recycling. ShowCellRt[i] displays
 * MyCellList[CellPointer + i], and every add, remove and recycle step keeps that mapping.
 */
using System.Collections; using System.Collections.Generic; using UnityEngine; using UnityEngine.UI; using UnityEngine.EventSystems; using XLua;  /// <summary> /// Simple UI loop list /// </summary>
[ReflectionUse, Hotfix(HotfixFlag.Stateless)]
public abstract class AllUILoopPlus<T> : MonoBehaviour, IPointerDownHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
{
	#region Inspector Settings
	/// <summary>
	/// Picks the axis for ContentRtAnchoredPos, the spacer sizes and GetPreferredSize.
	/// </summary>
	[SerializeField]
	private Direction MyDirection = Direction.Vertical;

	/// <summary>
	/// Row Cell Number
	/// </summary>
	public int RowNum;

	/// <summary>
	/// Column Cell Number
	/// </summary>
	public int ColumnNum;

	/// <summary>
	/// RowNum times ColumnNum is the largest pool size; ColumnNum is also how many cells move in
	/// each recycle step.
	/// </summary>
	public int WideColumnNum;

	/// <summary>
	/// Total Top Height (choose in Content and add it if it's CellLayoutGroup)
	/// </summary>
	public float TopHeight;

	/// <summary>
	/// Roll duration
	/// </summary>
	public float RollTime = 1f;

	/// <summary>
	/// Minimum speed of Roll Up or Roll Down
	/// </summary>
	public float MinSpeed = 5000f;

	/// <summary>
	/// Roll to Bottom speed
	/// </summary>
	public float ToBottomSpeed = 100000f;

	/// <summary>
	/// Current ScrollSpeed
	/// </summary>
	private float RollSpeed;

	/// <summary>
	/// Allows one AddCellFunc call at the end of the data, and is set again once the list grows
	/// past OldCellCount.
	/// </summary>
	private bool IsAdd = true;

	/// <summary>
	/// Current pool size: at most RowNum * ColumnNum, and never more than the number of data items.
	/// </summary>
	private int MaxCount;

	/// <summary>
	/// Last value given to OnScroll. Its y value is read when an automatic roll reaches the end of
	/// the data.
	/// </summary>
	private Vector2 ScrollV2 = Vector2.one;

	[SerializeField]
	private ScrollRect ScrollRt;

	[SerializeField]
	private RectTransform ContentRt;

	[SerializeField]
	private LayoutElement TopCube;

	[SerializeField]
	private LayoutElement BottomCube;

	/// <summary>
	/// The caller's list is kept by reference and returned from the add and remove methods, so both
	/// sides see one list.
	/// </summary>
	private List<T> MyCellList = null;

	private List<RectTransform> ShowCellRt = null;
	#endregion

	#region Private Param
	/// <summary>
	/// Index in MyCellList of the data shown by ShowCellRt[0].
	/// </summary>
	private int CellPointer = 0;

	private bool IsStartLoop = false;

	private bool IsSpeedinessUp = false;

	private bool IsSpeedinessDown = false;

	private int OldCellCount = 0;

	private float SpeedinessPos = 0;

	private int scrollDirection = 0;

	private float lastPos = 0;

	private enum Direction
	{
		/// <summary>
		/// Normal Horizontal Roll
		/// </summary>
		Horizontal,
		/// <summary>
		/// Normal Vertical Roll
		/// </summary>
		Vertical,
	}

	public bool UseSetRectTrans = true;
	#endregion

	#region Public Data
	/// <summary>
	/// Scroll offset along the active axis. Horizontal x is negated so that a larger value means
	/// further into the list on either axis.
	/// </summary>
	protected float ContentRtAnchoredPos
	{
		get
		{
			if (MyDirection == Direction.Vertical)
			{
				return ContentRt.anchoredPosition.y;
			}
			else
			{
				return -ContentRt.anchoredPosition.x;
			}
		}

		set
		{
			if (MyDirection == Direction.Vertical)
			{
				ContentRt.anchoredPosition = new Vector2(ContentRt.anchoredPosition.x, value);
			}
			else
			{
				ContentRt.anchoredPosition = new Vector2(-value, ContentRt.anchoredPosition.y);
			}
		}
	}

	/// <summary>
	/// Content Top (GameObject) Height
	/// </summary>
	private float TopCubeSize
	{
		get
		{
			return MyDirection == Direction.Vertical ? TopCube.preferredHeight : TopCube.preferredWidth;
		}

		set
		{
			if (MyDirection == Direction.Vertical)
			{
				TopCube.preferredHeight = value;
			}
			else
			{
				TopCube.preferredWidth = value;
			}
		}
	}

	/// <summary>
	/// Content Bottom (GameObject) Height
	/// </summary>
	private float BottomCubeSize
	{
		get
		{
			return MyDirection == Direction.Vertical ? BottomCube.preferredHeight : BottomCube.preferredWidth;
		}

		set
		{
			if (MyDirection == Direction.Vertical)
			{
				BottomCube.preferredHeight = value;
			}
			else
			{
				BottomCube.preferredWidth = value;
			}
		}
	}
	#endregion

	/// <summary>
	/// Find the ScrollRect if not assigned
	/// </summary>
	void Start()
	{
		if (ScrollRt == null)
		{
			ScrollRt = gameObject.GetComponent<ScrollRect>();
		}
	}

	/// <summary>
	/// List Init
	/// </summary>
	/// <param name="CellList">List</param>
	protected void InitUILoop(List<T> CellList)
	{
		// The scroll offset is reset only when UseSetRectTrans is on; the spacers are always
		// reset.
		if (UseSetRectTrans)
		{
			ContentRtAnchoredPos = 0;
		}

		TopCubeSize = 0;
		BottomCubeSize = 0;

		MyCellList = CellList;
		MaxCount = RowNum * ColumnNum;
		CellPointer = 0;

		// With 4 items, RowNum 3 and ColumnNum 2, the pool holds 4 cells, not 6.
		if (MaxCount > MyCellList.Count)
		{
			MaxCount = MyCellList.Count;
		}

		ShowCellRt = new List<RectTransform>();
		for (int i = 0; i < MaxCount; i++)
		{
			// Creation stops early while ShopPanelMgr.threadStop is set, so the pool can hold
			// fewer than MaxCount cells.
			if (ShopPanelMgr.threadStop)
			{
				break;
			}
			ShowCellRt.Add(CreateCellFunc(MyCellList[i], ContentRt, null));
		}

		OldCellCount = 0;
		IsStartLoop = true;
	}

	/// <summary>
	/// Add Data
	/// </summary>
	/// <param name="Data">Single Data</param>
	protected List<T> AddLoop(T Data)
	{
		// The first add on an uninitialised list builds a one-item list and runs the full
		// InitUILoop.
		if (MyCellList == null)
		{
			List<T> AddData = new List<T>();
			AddData.Add(Data);
			InitUILoop(AddData);
			return MyCellList;
		}
		else
		{
			MyCellList.Add(Data);
			// A new cell is made only while the pool is below capacity; otherwise the item waits
			// until recycling reaches it.
			if ((RowNum * ColumnNum) > MaxCount)
			{
				MaxCount++;
				ShowCellRt.Insert(MaxCount - 1, CreateCellFunc(Data, ContentRt, null));
			}
			return MyCellList;
		}
	}

	/// <summary>
	/// Roll to Record Pos
	/// </summary>
	public void SpeedinessStart(float StopPos)
	{
		ScrollRt.inertia = false;
		SpeedinessPos = StopPos;

		if (ContentRtAnchoredPos > StopPos)
		{
			// Speed is distance / RollTime, with MinSpeed as the floor. With 2000 units, RollTime
			// 1 and MinSpeed 5000, the roll runs at 5000 and takes 0.4 s.
			RollSpeed = (ContentRtAnchoredPos - StopPos) / RollTime < MinSpeed ? MinSpeed : (ContentRtAnchoredPos - StopPos) / RollTime;
			IsSpeedinessDown = true;
		}
		else if (ContentRtAnchoredPos < StopPos)
		{
			RollSpeed = (StopPos - ContentRtAnchoredPos) / RollTime < MinSpeed ? MinSpeed : (StopPos - ContentRtAnchoredPos) / RollTime;
			IsSpeedinessUp = true;
		}
	}

	/// <summary>
	/// Roll to Lowest Position
	/// </summary>
	public void SpeedinessToBottom()
	{
		// When all data fits in the pool, the target is the content's preferred size minus the
		// viewport size, and nothing rolls if the content is shorter.
		if ((RowNum * ColumnNum) > MyCellList.Count)
		{
			float StopPos;
			float ContentHeight;
			if (MyDirection == Direction.Vertical)
			{
				StopPos = (transform as RectTransform).rect.height;
			}
			else
			{
				StopPos = (transform as RectTransform).rect.width;
			}

			ContentHeight = GetPreferredSize(ContentRt);
			if ((ContentHeight - StopPos) > 0)
			{
				SpeedinessStart(ContentHeight - StopPos);
			}
		}
		else
		{
			// Otherwise the roll has no target. updateDown stops it once the data end is reached
			// and ScrollV2.y is at most 0.
			ScrollRt.inertia = false;
			SpeedinessPos = float.MaxValue;
			RollSpeed = ToBottomSpeed;
			IsSpeedinessUp = true;
		}
	}

	/// <summary>
	/// Stop Roll
	/// </summary>
	public void SpeedinessStop()
	{
		IsSpeedinessUp = false;
		IsSpeedinessDown = false;
	}

	public void OnScroll(Vector2 v2)
	{
		ScrollV2 = v2;
	}

	/// <summary>
	/// Remove Item
	/// </summary>
	/// <param name="ReCellRt">Item RT</param>
	protected List<T> RemoveCell(RectTransform ReCellRt)
	{
		// Linear search for the cell in the pool. Index equals MaxCount when the cell is not in
		// the pool.
		int Index = 0;
		for (; Index < MaxCount; Index++)
		{
			if (ReCellRt == ShowCellRt[Index])
			{
				break;
			}
		}

		if (Index == MaxCount)
		{
			return RemoveNoList(ReCellRt);
		}

		return RemoveInList(ReCellRt, Index);
	}

	/// <summary>
	/// Remove List Item
	/// </summary>
	/// <param name="ReCellRt">Item RT</param>
	/// <param name="Index">Item Pointer</param>
	private List<T> RemoveInList(RectTransform ReCellRt, int Index)
	{
		// There is more data after the window. The pool is shifted left, and the removed cell is
		// reused at the end for the next item. The bottom spacer first gains the removed cell's
		// size and then loses the new cell's size, so the total length is kept.
		if (CellPointer + MaxCount < MyCellList.Count)
		{
			for (int i = Index; i < MaxCount - 1; i++)
			{
				ShowCellRt[i] = ShowCellRt[i + 1];
			}
			MyCellList.RemoveAt(CellPointer + Index);
			BottomCubeSize += GetPreferredSize(ReCellRt);
			ShowCellRt[MaxCount - 1] = CreateCellFunc(MyCellList[CellPointer + MaxCount - 1], ContentRt, ReCellRt);
			ShowCellRt[MaxCount - 1].SetAsLastSibling();
			LayoutRebuilder.ForceRebuildLayoutImmediate(ShowCellRt[MaxCount - 1]);
			BottomCubeSize -= GetPreferredSize(ShowCellRt[MaxCount - 1]);
		}
		else if (CellPointer > 0)
		{
			// The window is at the end of the data. The pool is shifted right, and the item before
			// the window is pulled in at the front. CellPointer then drops by one, which can leave
			// it off row alignment.
			for (int i = Index; i > 0; i--)
			{
				ShowCellRt[i] = ShowCellRt[i - 1];
			}
			MyCellList.RemoveAt(CellPointer + Index);
			TopCubeSize += GetPreferredSize(ReCellRt);
			ShowCellRt[0] = CreateCellFunc(MyCellList[CellPointer - 1], ContentRt, ReCellRt);
			ShowCellRt[0].SetAsFirstSibling();
			LayoutRebuilder.ForceRebuildLayoutImmediate(ShowCellRt[0]);
			TopCubeSize -= GetPreferredSize(ShowCellRt[0]);
			CellPointer--;
		}
		else
		{
			// All remaining data fits. The removed cell is hidden at the end and the pool shrinks
			// by one.
			for (int i = Index; i < MaxCount - 1; i++)
			{
				ShowCellRt[i] = ShowCellRt[i + 1];
			}
			MyCellList.RemoveAt(CellPointer + Index);
			ShowCellRt[MaxCount - 1] = ReCellRt;
			ShowCellRt[MaxCount - 1].SetAsLastSibling();
			ShowCellRt[MaxCount - 1].gameObject.SetActive(false);
			MaxCount--;
		}
		return MyCellList;
	}

	/// <summary>
	/// Remove UnList Item
	/// </summary>
	/// <param name="ReCellRt">Item RT</param>
	private List<T> RemoveNoList(RectTransform ReCellRt)
	{
		// The cell is not in the pool, so its size is taken from whichever spacer is large enough,
		// the top one first.
		if (TopCubeSize >= GetPreferredSize(ReCellRt))
		{
			TopCubeSize -= GetPreferredSize(ReCellRt);
		}
		else if (BottomCubeSize >= GetPreferredSize(ReCellRt))
		{
			BottomCubeSize -= GetPreferredSize(ReCellRt);
		}
		// The data is found through the cell's T component. If that component is missing, the list
		// is left as it is.
		var CellData = ReCellRt.GetComponent<T>();
		if (CellData != null)
		{
			MyCellList.Remove(CellData);
		}
		return MyCellList;
	}

	/// <summary>
	/// Delete All Cell
	/// </summary>
	public void CleanCell()
	{
		// The loop stays stopped until InitUILoop runs again; MyCellList is kept.
		CleanCellFunc(ContentRt);
		IsStartLoop = false;
		if (UseSetRectTrans)
		{
			ContentRtAnchoredPos = 0;
		}
		TopCubeSize = 0;
		BottomCubeSize = 0;
	}

	/// <summary>
	/// Loop Synchronization
	/// </summary>
	protected void BaseUpdate()
	{
		if (IsStartLoop && !NewArrivalsView.isClose)
		{
			SpeedinessLoop();
			ShowCellLoop();
		}
	}

	/// <summary>
	/// List Cell Loop
	/// </summary>
	private void ShowCellLoop()
	{
		if (MyCellList.Count > OldCellCount && !IsAdd)
		{
			IsAdd = true;
		}

		// A lastPos of zero counts as no earlier sample, so on that frame the previous
		// scrollDirection is kept.
		if (lastPos == 0)
		{
			lastPos = ContentRtAnchoredPos;
		}
		else
		{
			if (ContentRtAnchoredPos > lastPos)
			{
				scrollDirection = 1;
			}
			else if (ContentRtAnchoredPos < lastPos)
			{
				scrollDirection = -1;
			}
			else
			{
				scrollDirection = 0;
			}

			lastPos = ContentRtAnchoredPos;
		}
		

		if (scrollDirection == 1)
		{
			updateDown();
		}
		else if (scrollDirection == -1)
		{
			updateUp();
		}
	}

	private void updateDown()
	{
		// Runs while the first row lies fully above the view. With TopCubeSize 0, TopHeight 20,
		// rows 100 high and an offset of 130: 110 > 100, so one row is recycled and TopCubeSize
		// becomes 100. The next check gives 10, which stops the loop.
		while (ShowCellRt.Count > 0 && ContentRtAnchoredPos - TopCubeSize - TopHeight > GetPreferredSize(ShowCellRt[0]))
		{
			if (CellPointer + MaxCount < MyCellList.Count)
			{
				CellPointer += ColumnNum;
				// The first row is moved to the end of the pool, and its size is added to the top
				// spacer before the cells are refilled.
				ShowCellLoop(true);
				for (int i = MaxCount - ColumnNum; i < MaxCount; i++)
				{
					if (CellPointer + i < MyCellList.Count)
					{
						ShowCellRt[i] = CreateCellFunc(MyCellList[CellPointer + i], ContentRt, ShowCellRt[i]);
						ShowCellRt[i].SetAsLastSibling();
						LayoutRebuilder.ForceRebuildLayoutImmediate(ShowCellRt[i]);
					}
					else
					{
						// Slots with no data left behind them have their GameObject destroyed.
						Destroy(ShowCellRt[i].gameObject);
					}
				}
				// The first cell of the new last row stands for the whole row's size; the bottom
				// spacer is clamped at zero.
				BottomCubeSize = (BottomCubeSize - GetPreferredSize(ShowCellRt[MaxCount - ColumnNum])) > 0 ? (BottomCubeSize - GetPreferredSize(ShowCellRt[MaxCount - ColumnNum])) : 0;
			}
			else
			{
				// AddCellFunc gets the whole list once, and again only after it has grown.
				if (IsAdd)
				{
					IsAdd = false; OldCellCount = MyCellList.Count;
					AddCellFunc(MyCellList);
				}

				if (IsSpeedinessUp && ScrollV2.y <= 0)
				{
					IsSpeedinessUp = false;
				}
				break;
			}
		}
	}

	private void updateUp()
	{
		// Runs while part of the top spacer area is inside the view.
		while (ShowCellRt.Count > 0 && ContentRtAnchoredPos - TopCubeSize - TopHeight < 0)
		{
			if (CellPointer > 0)
			{
				// CellPointer moves in whole rows, but a removal can leave it off row alignment;
				// if it would go below zero it is reset to zero and the other cells are refilled.
				CellPointer -= ColumnNum;
				ShowCellLoop(false);
				if (CellPointer < 0)
				{
					CellPointer = 0;
					for (int i = MaxCount - 1; i >= ColumnNum; i--)
					{
						ShowCellRt[i] = CreateCellFunc(MyCellList[i], ContentRt, ShowCellRt[i]);
						LayoutRebuilder.ForceRebuildLayoutImmediate(ShowCellRt[i]);
					}
				}
				// Filled from the last index to the first, so that SetAsFirstSibling leaves
				// ShowCellRt[0] first.
				for (int i = ColumnNum - 1; i >= 0; i--)
				{
					ShowCellRt[i] = CreateCellFunc(MyCellList[CellPointer + i], ContentRt, ShowCellRt[i]);
					ShowCellRt[i].SetAsFirstSibling();
					LayoutRebuilder.ForceRebuildLayoutImmediate(ShowCellRt[i]);
				}
				TopCubeSize = (TopCubeSize - GetPreferredSize(ShowCellRt[0])) > 0 ? (TopCubeSize - GetPreferredSize(ShowCellRt[0])) : 0;
			}
			else
			{
				// At the first item, a downward roll ends only once the offset has reached zero.
				if (ContentRtAnchoredPos <= 0)
				{
					IsSpeedinessDown = false;
				}
				break;
			}
		}
	}

	/// <summary>
	/// Rotates the pool by one row. With MaxCount 6 and ColumnNum 2, true turns [a b c d e f] into
	/// [c d e f a b], and false turns it into [e f a b c d]. The matching spacer grows by the size
	/// of the row that moved.
	/// </summary>
	private void ShowCellLoop(bool IsUp)
	{
		if (IsUp)
		{
			RectTransform[] TopCellRt = new RectTransform[ColumnNum];
			for (int i = 0; i < ColumnNum; i++)
			{
				TopCellRt[i] = ShowCellRt[i];
			}
			for (int i = 0; i <= MaxCount - ColumnNum - 1; i++)
			{
				ShowCellRt[i] = ShowCellRt[i + ColumnNum];
			}
			for (int i = 0; i < ColumnNum; i++)
			{
				ShowCellRt[MaxCount - ColumnNum + i] = TopCellRt[i];
			}
			TopCubeSize += GetPreferredSize(TopCellRt[0]);
		}
		else
		{
			RectTransform[] BottomCellRt = new RectTransform[ColumnNum];
			for (int i = 0; i < ColumnNum; i++)
			{
				BottomCellRt[i] = ShowCellRt[MaxCount - ColumnNum + i];
			}
			for (int i = MaxCount - 1; i >= ColumnNum; i--)
			{
				ShowCellRt[i] = ShowCellRt[i - ColumnNum];
			}
			for (int i = ColumnNum - 1; i >= 0; i--)
			{
				ShowCellRt[i] = BottomCellRt[i];
			}
			BottomCubeSize += GetPreferredSize(BottomCellRt[0]);
		}
	}

	/// <summary>
	/// Adds up the preferred height (vertical) or width (horizontal) of each given transform.
	/// </summary>
	private float GetPreferredSize(params RectTransform[] RtArray)
	{
		float ResSize = 0;
		foreach (var Rt in RtArray)
		{
			ResSize += MyDirection == Direction.Vertical ? LayoutUtility.GetPreferredHeight(Rt) : LayoutUtility.GetPreferredWidth(Rt);
		}
		return ResSize;
	}

	/// <summary>
	/// Roll Synchronization
	/// </summary>
	private void SpeedinessLoop()
	{
		// The upward roll wins if both flags are set. Either roll is clamped to SpeedinessPos when
		// it passes it, and that ends the roll.
		if (IsSpeedinessUp)
		{
			ContentRtAnchoredPos += RollSpeed * Time.deltaTime;

			if (ContentRtAnchoredPos > SpeedinessPos)
			{
				ContentRtAnchoredPos = SpeedinessPos;
				IsSpeedinessUp = false;
			}
		}
		else if (IsSpeedinessDown)
		{
			ContentRtAnchoredPos -= RollSpeed * Time.deltaTime;
			if (ContentRtAnchoredPos < SpeedinessPos)
			{
				ContentRtAnchoredPos = SpeedinessPos;
				IsSpeedinessDown = false;
			}
		}
	}

	/// <summary>
	/// Touch down,Stop Roll
	/// </summary>
	/// <param name="eventData"></param>
	public virtual void OnPointerDown(PointerEventData eventData)
	{
		SpeedinessStop();
	}

	/// <summary>
	/// Drag Begin,Stop Roll
	/// </summary>
	/// <param name="eventData"></param>
	public virtual void OnBeginDrag(PointerEventData eventData)
	{
		SpeedinessStop();
	}

	/// <summary>
	/// Drag,None Code
	/// </summary>
	/// <param name="eventData"></param>
	public virtual void OnDrag(PointerEventData eventData)
	{
	}

	/// <summary>
	/// Turns back on the inertia that SpeedinessStart and SpeedinessToBottom switch off.
	/// </summary>
	public virtual void OnEndDrag(PointerEventData eventData)
	{
		if (!ScrollRt.inertia)
		{
			ScrollRt.inertia = true;
		}
	}

	/// <summary>
	/// Create Face Cell
	/// </summary>
	/// <param name="CellData">Face Data</param>
	/// <param name="ParentRt">Parent Transform</param>
	/// <param name="LowCellRt">Order Component</param>
	protected abstract RectTransform CreateCellFunc(T CellData, RectTransform ParentRt, RectTransform LowCellRt);

	/// <summary>
	/// Clear Cell
	/// </summary>
	/// <param name="ParentRt">Parent Copponent</param>
	protected abstract void CleanCellFunc(RectTransform ParentRt);

	/// <summary>
	/// Custom instantiate element
	/// </summary>
	/// <param name="CellList"></param>
	protected abstract void AddCellFunc(List<T> CellList);
}
