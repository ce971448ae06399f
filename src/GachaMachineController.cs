/*
 * Runs a prize machine in the menu: a coin is paid, a lever turns, a ball falls, and then a random
 * reward is unlocked in the save game and shown in a pop-up. Start adds an FSM component and binds
 * the three nested states to this controller. InsertCoins charges the player and moves from Idle
 * to Rotating. Rotating moves to BallFalling after the lever has turned 180 degrees, and
 * BallFalling returns to Idle and calls GetReward after three seconds. GetReward picks a reward
 * kind and a vehicle category, updates the save game and shows GachaPopUp with a car preview.
 */
using UnityEngine;
using System.Collections.Generic;

public class GachaMachineController : MonoBehaviour
{
	public Transform spawnPoint;	
	public MenuState2 menu;
	public MenuCamera menuCamera;
	public AudioClip insertCoin;
	public AudioClip itemWon;
	public AudioClip ballFalling;
	public StateIdle stateIdle;
	public StateRotating stateRotating;
	public StateBallFalling stateBallFalling;
	public GameObject carPreviewPrefab;

	[HideInInspector]
	public FSM fsm;

	public enum RewardType
	{
		Decal,
		TintableDecal,
		BodyColor,
		SpoilerColor,
		Skid,
		Neon,
		CarPart,
	}

	/// <summary>
	/// Reward groups, indexed by the values in gameParams.gachaRewardSequence and by the positions
	/// in gachaDefaultChances. GetRewardType picks a group and then one member of it uniformly, so
	/// group 0 gives body or spoiler colour with equal odds.
	/// </summary>
	private RewardType[][] rewardCategories = 
	{
		new RewardType[] { RewardType.BodyColor, RewardType.SpoilerColor },
		new RewardType[] { RewardType.Decal },
		new RewardType[] { RewardType.TintableDecal, RewardType.Skid },
		new RewardType[] { RewardType.Neon },
		new RewardType[] { RewardType.CarPart }
	};

	private void Start()
	{
		// fsm only exists after Start, so InsertCoins and IsLocked must not be called earlier.
		fsm = gameObject.AddComponent<FSM>();
		// Each state needs its owner before the first ChangeState, because Enter reads owner.
		stateIdle.Init(this);
		stateRotating.Init(this);
		stateBallFalling.Init(this);

		fsm.ChangeState(stateIdle);
	}

	[System.Serializable]
	public class GachaMachineState : FSM.State
	{
		protected GachaMachineController owner;

		public void Init(GachaMachineController _owner)
		{
			owner = _owner;
		}
	}

	[System.Serializable]
	public class StateIdle : GachaMachineState
	{
		public Transform gachaPivot;

		public override void Enter()
		{
			// This runs on every entry, so after each round the camera goes back to the machine
			// pivot.
			owner.menuCamera.Set(gachaPivot, 6.5f, new Vector2(130, 0), new Vector2(0.5f, 0.55f));
			owner.menuCamera.SetAngleXLim(45, 135);
		}

	}

	[System.Serializable]
	public class StateRotating : GachaMachineState
	{
		public GameObject lever;
		private float rotationAmount;
		private float speed = 200;

		public override void Enter()
		{
			// At 200 per second the 180 degree turn takes about 0.9 s; at 60 fps about 3.33 is
			// removed each frame. The switch to the falling state happens on the first frame after
			// rotationAmount reaches zero or below.
			rotationAmount = 180;
			owner.menuCamera.Set(owner.spawnPoint, 2, new Vector2(90, 0), new Vector2(0.5f, 0.75f));
			owner.menuCamera.SetAngleXLim(45, 135);
		}

		public override void Execute()
		{
			if (rotationAmount <= 0)
				ChangeState(owner.stateBallFalling);
			else
			{
				rotationAmount -= speed * Time.deltaTime;
				lever.transform.Rotate(Vector3.left, speed * Time.deltaTime);
			}
			
		}

	}

	[System.Serializable]
	public class StateBallFalling : GachaMachineState
	{
		public GameObject rewardPrefab;
		private float remainingTime;
		private GameObject sphere;

		public override void Enter()
		{
			// The small random offset and random rotation, plus the fixed torque below, make each
			// ball fall differently.
			sphere = (GameObject)Instantiate(rewardPrefab, owner.spawnPoint.position + UnityEngine.Random.onUnitSphere * 0.01f, UnityEngine.Random.rotation);
			sphere.rigidbody.AddRelativeTorque(new Vector3(0.5f, 0.3f, 0.1f) * 15);
			SoundManager.Instance.Play2DSound(owner.ballFalling);

			remainingTime = 3;
		}

		public override void Execute()
		{
			// The state is set back to Idle before GetReward runs, so IsLocked is already false
			// while the reward pop-up is built.
			remainingTime -= Time.deltaTime;
			if (remainingTime <= 0)
			{
				Destroy(sphere);
				ChangeState(owner.stateIdle);
				owner.GetReward();
			}
		}

	}

	public void InsertCoins()
	{
		if (fsm.GetCurrentState() != stateIdle) return;

		// Any free round makes the price 0, so the balance check below always passes. For example,
		// gachaFreeRounds 2 gives a free spin and leaves 1.
		int price = Blackboard.Instance.saveGame.gachaFreeRounds > 0 ? 0 : Blackboard.Instance.gameParams.gachaMachinePrice;

		if (Blackboard.Instance.saveGame.money2 < price)
		{
			TRN2Utils.ShowCoinsPopUp(1);
			return;
		}

		// The bottom bar stays hidden for the whole round; GetReward shows it again at its end.
		menu.barBottom.Hide();

		SoundManager.Instance.Play2DSound(insertCoin);
		Blackboard.Instance.saveGame.money2 -= price;
		if (Blackboard.Instance.saveGame.gachaFreeRounds > 0)
			Blackboard.Instance.saveGame.gachaFreeRounds--;

        fsm.ChangeState(stateRotating);
	}

	public bool IsLocked()
	{
		return fsm.GetCurrentState() != stateIdle;
	}

	/// <summary>
	/// The first rewardSequence.Length uses follow the fixed sequence; later uses draw a weighted
	/// index. With chances {4,1,1,1,1}, the total is 8. A draw of 3.5 gives 3.5-4 = -0.5, which
	/// picks index 0. A draw of 6.2 goes 2.2, 1.2, 0.2, -0.8 and picks index 3. The loop stops at
	/// the last index, so any remainder lands there.
	/// </summary>
	private RewardType GetRewardType(int _gachaUses)
	{
		int[] rewardSequence = Blackboard.Instance.gameParams.gachaRewardSequence;
		float[] chances = Blackboard.Instance.gameParams.gachaDefaultChances;

		int rewardCategoryIdx;
		if (_gachaUses < rewardSequence.Length)
			rewardCategoryIdx = rewardSequence[_gachaUses];
		else
		{
			float dartNum = 0;
			for (int i = 0; i < chances.Length; i++)
				dartNum += chances[i];

			float val = Random.Range(0.0f, dartNum);
			for (rewardCategoryIdx = 0; rewardCategoryIdx < chances.Length - 1; rewardCategoryIdx++)
			{
				val -= chances[rewardCategoryIdx];
				if (val <= 0)
					break;
			}
		}

		return rewardCategories[rewardCategoryIdx][Random.Range(0, rewardCategories[rewardCategoryIdx].Length)];
	}

	private void GetReward()
	{
		SaveGame sg = Blackboard.Instance.saveGame;
		// The post-increment passes the count before this use, so the very first use reads
		// rewardSequence[0].
		RewardType rt = GetRewardType(sg.gachaUses++);
		// The integer Random.Range excludes its upper bound, giving 0 to 2; the ending array below
		// maps these to the F1, offroad and boat texts.
		Blackboard.ScenarioType category = (Blackboard.ScenarioType)Random.Range(0, 3);

		VehicleSpecs vs = Blackboard.Instance.vehicleSpecs;
		string partName = string.Empty;
		int partIdx = -1;
		string text = string.Empty;
		Transform part = null;
		switch (rt)
		{
			case RewardType.Decal:
				{
					// Only indexes whose resource decals/decal_i loads are kept. The tintable case
					// below looks for the same name with a "t" suffix, and both store the result
					// under "decal".
					int decalCount = vs.GetSize(category, "decal");
					List<int> indexes = new List<int>();
					for (int i = 0; i < decalCount; i++)
					{
						if (Resources.Load("decals/decal_" + i) != null)
							indexes.Add(i);
					}
					partName = "decal";
					partIdx = indexes[Random.Range(0, indexes.Count)];
					text += LocalizationManager.getInstance().GetText("GACHA_REWARD_DECAL");
					break;
				}

			case RewardType.TintableDecal:
				{
					int decalCount = vs.GetSize(category, "decal");
					List<int> indexes = new List<int>();
					for (int i = 0; i < decalCount; i++)
					{
						if (Resources.Load("decals/decal_" + i + "t") != null)
							indexes.Add(i);
					}
					partName = "decal";
					partIdx = indexes[Random.Range(0, indexes.Count)];
					text += LocalizationManager.getInstance().GetText("GACHA_REWARD_DECAL_TINTABLE");
					
					break;
				}

			case RewardType.BodyColor:
				partName = "skinColor";
				partIdx = Random.Range(0, vs.GetSize(category, "skinColor"));
				text += LocalizationManager.getInstance().GetText("GACHA_REWARD_SKIN_COLOR");
				break;

			case RewardType.SpoilerColor:
				partName = "spoilerColor";
				partIdx = Random.Range(0, vs.GetSize(category, "spoilerColor"));
				text += LocalizationManager.getInstance().GetText("GACHA_REWARD_SPOILER_COLOR");
				break;

			case RewardType.Skid:
				partName = "skid";
				partIdx = Random.Range(0, vs.GetSize(category, "skid"));
				// The category is drawn again from the first two values only after the index has
				// been taken from the first category's size.
				category = (Blackboard.ScenarioType)Random.Range(0, 2);
				text += LocalizationManager.getInstance().GetText("GACHA_REWARD_SKID_COLOR");
				break;

			case RewardType.Neon:
				partName = "neon";
				partIdx = Random.Range(0, vs.GetSize(category, "neon"));
				text += LocalizationManager.getInstance().GetText("GACHA_REWARD_NEON_LIGHTS");
				break;

			case RewardType.CarPart:
				{
					// Candidates are parts whose first level is in the player's highest tier, with
					// a zero prize1 cost and a nonzero prize2 cost. The pop-up text is the part's
					// own name rather than a localized key.
					partName = category == Blackboard.ScenarioType.WATER ? "chassis" : "skin";

					int highestTier = Blackboard.Instance.saveGame.careerProgression.GetHighestTier();
					List<int> candidates = new List<int>();
					for (int s = vs.GetSize(category, partName), j = 0; j < s; j++)
					{
						VehicleSpecs.PartSpec ps = vs.GetPartSpec(category, partName, j);
						if (ps.levels[0].tier == highestTier && ps.levels[0].cost.prize1 == 0 && ps.levels[0].cost.prize2 != 0)
							candidates.Add(j);
					}
					partIdx = candidates[Random.Range(0, candidates.Count)];
					text += vs.GetPartSpec(category, partName, partIdx).name;
				}
				break;
		}

		// The preview uses a copy of the current selection with only the won item swapped in, so
		// the saved selection is untouched at this point.
		Dictionary<string, int> parts = new Dictionary<string, int>(Blackboard.Instance.saveGame.selectedPart.GetParts(category));
		parts[partName] = partIdx;

		part = ((GameObject)Instantiate(carPreviewPrefab)).transform;
		part.GetComponent<CarPreview>().Set(category, parts, partName == "neon", partName == "skid");
		TRN2Utils.ChangeLayerRecursively(part.gameObject, LayerMask.NameToLayer("InfoPopUp"));
		part.localScale = Vector3.one * (category == Blackboard.ScenarioType.WATER ? 200 : 400);

		string[] ending = { "GACHA_REWARD_FOR_F1", "GACHA_REWARD_FOR_OFFROAD", "GACHA_REWARD_FOR_BOAT" };
		text = text + " " + LocalizationManager.getInstance().GetText(ending[(int)category]);

		// Unlocking raises the part's level to at least 1 and clears deliveryDate. The selection
		// changes only for parts not listed in GetCommonAttributes, and then the game is saved.
		if (partName != string.Empty)
		{
			SaveGame.VehiclePartsStatus.Status status = sg.vehiclePartsStatus.Get(category, partName, partIdx);
			status.level = Mathf.Max(1, status.level);
			status.deliveryDate = 0;

			if (System.Array.IndexOf<string>(VehicleSpecs.GetCommonAttributes(), partName) == -1)
				Blackboard.Instance.saveGame.selectedPart.Set(category, partName, partIdx);

			menu.barTop.workshopButton.Refresh();

			TRN2Analytics.LogPrizeMachineUsedEvent();

			Blackboard.Instance.Save();
		}

		SoundManager.Instance.Play2DSound(itemWon);
		// The music is set to the configured volume while the pop-up is created, then divided by
		// the gacha menu state's turnDownVolumeFactor.
		MusicManager.Instance.SetVolume(Blackboard.Instance.saveGame.gameConfig.musicVolume);
		GachaPopUp.ShowGachaPopUpOKCancel(text, part, "GACHA_SEE_PRIZE", "GACHA_SEE_LATER", 
			delegate() 
			{ 
				// The first button opens the shop at the won item; the second button only
				// dismisses the pop-up.
				menu.GoToShop(category, partName, partIdx);
			},
			delegate() {}
		);
		MusicManager.Instance.SetVolume(Blackboard.Instance.saveGame.gameConfig.musicVolume / menu.stateGacha.turnDownVolumeFactor);
		
		menu.barBottom.Show();
        menu.stateGacha.ResetPrice();
	}
}
