	/// <summary>
	/// Two enums of explicitly numbered identifiers with zero as the null entry: StateID lists
	/// states for level progress, selection, loading, travel and combat, and Transition lists the
	/// triggers that move between them.
	/// </summary>
	public enum StateID {
		NullStateID = 0,
		Locked = 1,
		Accessible = 2,
		Unlocked = 3,
		LevelComplete = 4,
		ZeroStars = 5,
		OneStar = 6,
		TwoStars = 7,
		Final = 8,
		Unselected = 9,
		AnimationGeneric = 10,
		Selected = 11,
		Init = 12,
		Intro = 13,
		Traveling = 14,
		InCombat = 15,
		Outro = 16,
		OutOfCombat = 17,
		PlayerTurn = 18,
		MonsterAction = 19,
		EnemyAction = 20,
	};
	public enum Transition {
		NullTransition = 0,
		TriggerGeneric = 1,
		TriggerTaskCompletion = 2,
		TriggerSkip = 3,
		Unlock = 4,
		AnimationEnd = 5,
		Finalize = 6,
		Reset = 7,
		SkipToComplete = 8,
		SkipToOneStar = 9,
		SkipToTwoStar = 10,
		FinishLoad = 11,
		StartTravel = 12,
		EnterCombat = 13,
		CompleteLevel = 14,
		StartPlayerTurn = 15,
		DoMonsterAction = 16,
		DoEnemyAction = 17,
		ExitCombat = 18,
	};
