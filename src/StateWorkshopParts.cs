/*
 * Runs a workshop menu screen that lists vehicle parts as thumbnails in the owner's bottom bar,
 * previews the chosen part on the 3D vehicle, and handles equipping, buying, upgrading and
 * skipping delivery waits against the Blackboard save game. One of the Set overloads fills the
 * item list before Enter turns each item into a thumbnail in options, lays pooled markers over
 * them and selects the first item. Each selection first reverts the previous preview to the
 * equipped part, then applies the new part, reframes the camera and rebuilds the action buttons
 * and stat bars. Purchases and equips change the save data, redraw buttons and markers, and then
 * save. Exit reverts the preview and returns every pooled marker.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[Serializable]
public class StateWorkshopParts : MainMenuState
{
	/// <summary>
	/// One entry in the list: a part kind within a vehicle category plus the index of one variant
	/// of that kind.
	/// </summary>
	public class Item
	{
		public Blackboard.ScenarioType category;
		public string partName;
		public int partIdx;

		public Item (Blackboard.ScenarioType _category, string _partName, int _partIdx)
		{
			category = _category;
			partName = _partName;
			partIdx = _partIdx;
		}

		/// <summary>
		/// Exactly five part names count as customizations; this decides the analytics event logged
		/// on purchase and which screen Back returns to.
		/// </summary>
		public bool IsCustomization()
		{
			if(partName == "decal" || partName == "spoilerColor" || partName == "skinColor" || partName == "skid" || partName == "neon")
				return true;

			return false;
		}
	}

	/// <summary>
	/// Current list shown by the screen; Set(List) swaps in the caller's list, so a later Set by
	/// name or tier clears that caller's list in place.
	/// </summary>
	List<Item> items = new List<Item>();
	public CarSpecsBar2			speedBar;
	public CarSpecsBar2			accelBar;
	public CarSpecsBar2			handlingBar;
	public Transform			buttonsNode;
	public BuyButton			buyButton;
	public BuyButton			upgradeButton;
	public BoundingBoxButton	equipButton;
	public ButtonSkipUpgrade	skipUpgradeButton;
	public BravoText			warningTier;
	/// <summary>
	/// Indexed by the integer value of the vehicle category, as is skidMarks.
	/// </summary>
	public Transform[]			shadows;
	public Transform			boatSupportShadow; //Tienes que reemplazar el de la lancha por este xk no tiene solo un shadow sino 2
	public GameObject[]			skidMarks;
	public GameObject			stats;
	public ScrollList2			decalColorsScrollList;
	public GameObject			decalColorButtonPrefab;
	public GameObject			defaultBorder;
	public GameObject			lockPrefab;
	public GameObject			equippedIconPrefab;
	public GameObject			purchasablePrefab;
	
	public AudioClip			itemBoughtFx;
	public GameObject			boughtParticles;
	public AudioClip			itemEquippedFx;
	public GameObject			sparkParticles;
	
	/// <summary>
	/// Shows the spec name of the selected part, not Item.partName.
	/// </summary>
	public BravoText			partName;

	/// <summary>
	/// Index into items of the previewed entry, or -1 before the first selection; RestoreMesh and
	/// SelectItem use -1 to skip work on the previous item.
	/// </summary>
	int							selectedIdx;
	CarParts					carWithSkinDisplaced;

	public override void Init(MenuState2 _owner)
	{
		base.Init(_owner);

		// Buy and upgrade share one handler, because both pay for the next level of the selected
		// part.
		buyButton.onButtonClicked += OnBuyClicked;
		upgradeButton.onButtonClicked += OnBuyClicked;
		equipButton.onTouch += OnEquipClicked;
		skipUpgradeButton.onTimeFinished += OnDeliverDateReached;
		skipUpgradeButton.onSkipClicked += OnSkipClicked;

		// One decal color button per entry of TRN2Utils.colorsArray, added in array order, so the
		// button's position in the scroll list equals its color index, which OnDecalColorClicked
		// relies on.
		for(int i=0; i<TRN2Utils.colorsArray.Length; ++i)
		{
			GameObject button = Instantiate(decalColorButtonPrefab) as GameObject;
			button.GetComponent<exSprite>().color = TRN2Utils.colorsArray[i];
			BoundingBoxButton buttonBound = button.GetComponent<BoundingBoxButton>();
			buttonBound.onTouch += OnDecalColorClicked;
			decalColorsScrollList.AddItem(buttonBound);
		}
	}

	void RefreshButtons()
	{
		// Each of the four marker passes first returns every pooled copy of its prefab, so
		// repeated calls rebuild the markers instead of stacking duplicates.
		TRN2Utils.ReturnAllPoolObjects(purchasablePrefab); 

		for(int i=0; i<items.Count; ++i)
		{
			// The "!" marker is hung on the separator one slot after the item, while equipped and
			// lock icons use the separator at the item's own slot.
			if(owner.barTop.workshopButton.Contains(items[i].category, items[i].partName, items[i].partIdx))
			{
				Transform t = PoolManager.Get(purchasablePrefab, Vector3.zero, Quaternion.identity).transform;
				t.gameObject.SetActive(true);
				t.parent = owner.bottomBar.GetSeparatorAtPos(i + 1);
				t.localPosition = new Vector3(-13f, 168.87f, 0f);

				t.FindChild("Text").GetComponent<BravoText>().SetText("!"); 
			}
		}
		
		TRN2Utils.ReturnAllPoolObjects(defaultBorder);
		for(int i=0; i<items.Count; ++i)
		{ 
			// Borders are parented to options[i], so options must already hold the thumbnails
			// built in Enter before this runs.
			exSpriteBorder	tmpBorder = PoolManager.Get(defaultBorder, Vector3.zero, Quaternion.identity).GetComponent<exSpriteBorder>();
			tmpBorder.gameObject.SetActive(true);
			tmpBorder.transform.parent = options[i]; 
			tmpBorder.transform.localPosition = -Vector3.back * 100f; 
			
			tmpBorder.width = owner.bottomBar.GetItemW();

			SetBorderColor(i);
		}

		TRN2Utils.ReturnAllPoolObjects(equippedIconPrefab);
		for(int i=0; i<items.Count; ++i)
		{
			// Marks an item as equipped when the saved selected index for its category and part
			// name equals its variant index.
			if(Blackboard.Instance.saveGame.selectedPart.Get(items[i].category, items[i].partName) == items[i].partIdx)
			{
				Transform	parent = owner.bottomBar.GetSeparatorAtPos(i);
				GameObject	go = PoolManager.Get(equippedIconPrefab, parent.position - Vector3.forward * 40f, Quaternion.identity);
				go.SetActive(true);
				go.transform.parent = parent;
			}
		}
		
		TRN2Utils.ReturnAllPoolObjects(lockPrefab);
		for(int i=0; i<items.Count; ++i)
		{
			SaveGame.VehiclePartsStatus.Status status = Blackboard.Instance.saveGame.vehiclePartsStatus.Get(items[i].category, items[i].partName, items[i].partIdx);
			// A stored level of 0 means the part is not owned, so it gets a lock icon.
			if(status.level == 0)
			{
				Transform	parent = owner.bottomBar.GetSeparatorAtPos(i);
				GameObject	go = PoolManager.Get(lockPrefab, parent.position - Vector3.forward * 40f, Quaternion.identity);
				go.SetActive(true);
				go.transform.parent = parent;
			}
		}
	}

	public void Set(List<Item> _items)
	{
		items = _items;
	}

	/// <summary>
	/// Variants of a part kind that is common to all vehicles are listed in index order; other
	/// kinds list owned variants first, then unowned ones, each group in index order. Example: four
	/// variants with levels 0, 2, 0, 1 are listed as 1, 3, 0, 2.
	/// </summary>
	public void Set(Blackboard.ScenarioType _category, string _partName)
	{
		items.Clear();

		// Calls items.Clear first, so the list holds only the variants of this one part kind.
		int count = Blackboard.Instance.vehicleSpecs.GetSize(VehicleSpecs.CategoryToStr(_category), _partName);

		//Si es un paramtro comun a todos los carros, no ordenamos acorde a si los tiene o no, porque no se puede adquirir de antemano.
		if(Array.IndexOf(VehicleSpecs.GetCommonAttributes(), _partName) != -1)
		{
			//Primero listamos los que estan disponibles
			for(int i=0; i<count; ++i)
			{
				items.Add(new Item(_category, _partName, i));
			}	
		}
		else
		{
			//Primero listamos los que estan disponibles
			for(int i=0; i<count; ++i)
			{
				SaveGame.VehiclePartsStatus.Status status = Blackboard.Instance.saveGame.vehiclePartsStatus.Get(_category, _partName, i);
				if(status.GetLevel() != 0)
					items.Add(new Item(_category, _partName, i));
			}
			
			//Despues agregar al final los que no estan disponibles
			for(int i=0; i<count; ++i)
			{
				SaveGame.VehiclePartsStatus.Status status = Blackboard.Instance.saveGame.vehiclePartsStatus.Get(_category, _partName, i);
				if(status.GetLevel() == 0)
					items.Add(new Item(_category, _partName, i));
			}
		}
	}

	/// <summary>
	/// Collects every variant of every part kind in the category whose first level belongs to the
	/// given tier.
	/// </summary>
	public void Set(Blackboard.ScenarioType _category, int _tier)
	{
		items.Clear();
		
		//Listar las partes en la misma categoria y tier.
		List<string> list = VehicleSpecs.GetAttributes(_category, false);
		// decalColor is dropped, since decal colors are chosen through the color scroll list and
		// not as items.
		list.Remove("decalColor");
		foreach(string partName in list)
		{
			int count = Blackboard.Instance.vehicleSpecs.GetSize(_category, partName);	
			for(int i=0; i<count; ++i)
			{
				VehicleSpecs.PartSpec partSpec = Blackboard.Instance.vehicleSpecs.GetPartSpec(_category, partName, i);
				if(partSpec.levels[0].tier == _tier)
					items.Add(new Item(_category, partName, i));
			}	
		}
	}

	public override void Enter()
	{	
		// Reset before building options so SelectItem(0) does not try to restore an item left over
		// from a previous visit.
		selectedIdx = -1;

		options = new Transform[items.Count];
		for(int i=0; i<options.Length; ++i)
		{
			// The thumbnail height is the distance between the top and bottom of the bottom bar,
			// minus 50.
			options[i] = TRN2Utils.GetThumbnail(items[i].category, items[i].partName, items[i].partIdx, owner.bottomBar.transform.position.y - owner.bottomBar.bottomRight.transform.position.y - 50f); 
			TRN2Utils.ChangeLayerRecursively(options[i].gameObject, LayerMask.NameToLayer("HUD"));

			VehicleSpecs.PartSpec partSpec = Blackboard.Instance.vehicleSpecs.GetPartSpec(items[i].category, items[i].partName, items[i].partIdx);
			// A part whose first level is above the highest unlocked tier has its thumbnail pushed
			// 300 units along local z.
			if(partSpec.levels[0].tier > Blackboard.Instance.saveGame.careerProgression.GetHighestTier()) //Enviar el thumbnail de un tier mas alto, hundido para que se aprecie el overlay
				options[i].GetChild(0).transform.Translate(-Vector3.back * 300f, Space.Self);
		}

		base.Enter();
		
		RefreshButtons();
		// Assumes items holds at least one entry; an empty list makes this index out of range.
		SelectItem(0);

		//subirle altura a los botones para el pooler de decals nada mas.
		if(items[selectedIdx].partName == "decal")
		{
			foreach (Transform button in buttonsNode) 
			    button.transform.Translate(0f, 80f, 0f);
		}
	}

	/// <summary>
	/// Puts the equipped variant back on the model for the kind of the previewed item, lowers the
	/// jack and hides the skid marks, so a preview never stays on the vehicle unless it was
	/// equipped.
	/// </summary>
	void RestoreMesh()
	{
		if(selectedIdx != -1)
		{
				int _idxEquiped = Blackboard.Instance.saveGame.selectedPart.Get(items[selectedIdx].category, items[selectedIdx].partName);
			
				UpdatePart(owner.carParts[(int)items[selectedIdx].category], items[selectedIdx].partName, _idxEquiped); 


				CarJack jack = owner.carParts[(int)items[selectedIdx].category].GetComponent<CarJack>();
				// Only a jack that exists is lowered; SelectItem raises it without such a check.
				if(jack != null) 
					jack.direction = CarJack.Direction.Down;

				if(items[selectedIdx].category != Blackboard.ScenarioType.WATER)
					skidMarks[(int)items[selectedIdx].category].SetActive(false);
		}
	}

	/// <summary>
	/// Resets a thumbnail border to white; SelectItem paints the selected one blue.
	/// </summary>
	void SetBorderColor(int _idx)
	{
		exSpriteBorder border = owner.bottomBar.GetItem(_idx).GetComponentInChildren<exSpriteBorder>();
		border.color = TRN2Utils.Color256(255, 255, 255);
	}

	/// <summary>
	/// Linear search on category, part name and variant index; when nothing matches, the selection
	/// stays as it was.
	/// </summary>
	public void SelectItem(Blackboard.ScenarioType _category, string _partName, int _idx)
	{
		for(int i=0; i<items.Count; ++i)
		{
			Item item = items[i];

			if(item.category == _category && item.partName == _partName && item.partIdx == _idx)
			{
				SelectItem(i);
				break;
			}
		}
	}

	/// <summary>
	/// Order matters: RestoreMesh must run while selectedIdx still points at the old item, and
	/// UpdateButtonsAndStats reads the new selectedIdx.
	/// </summary>
	void SelectItem(int _idx)
	{
		RestoreMesh();

		int lastIdx = selectedIdx;
		selectedIdx = _idx;

		UpdatePart(owner.carParts[(int)items[selectedIdx].category], items[selectedIdx].partName, items[selectedIdx].partIdx); 
		UpdateButtonsAndStats();

		if(lastIdx != -1)
			SetBorderColor(lastIdx);
		owner.bottomBar.GetItem(_idx).GetComponentInChildren<exSpriteBorder>().color = TRN2Utils.Color256(3, 120, 174); 

		Blackboard.ScenarioType category = items[selectedIdx].category;
		string partName = items[selectedIdx].partName; 
		VehicleParts vehicle = owner.carParts[(int)category];
		// The camera angle is saved before the switch below reframes the camera, so it can be put
		// back when only the variant changes.
		Vector2 angle = owner.menuCamera.Angle;
		
		// F1 and DIRT vehicles are cast to CarParts and WATER to BoatParts; any other category
		// leaves the camera as it is.
		switch(vehicle.category)
		{
		    case Blackboard.ScenarioType.F1:
			case Blackboard.ScenarioType.DIRT:
    		{
    			CarParts carParts = (CarParts)vehicle;
    			switch(partName)
    			{
    				case "skin":owner.menuCamera.Set(carParts.chassis.transform, 1.35f, new Vector2(90f, 0f), new Vector2(0.72f, 0.45f));		break;
    				case "chassis":		owner.menuCamera.Set(carParts.chassis.transform, 1.30f, new Vector2(123f, 48f), new Vector2(0.68f, 0.5f));		break;
    				case "engine":		owner.menuCamera.Set(carParts.engine.transform, 0.65f, new Vector2(0f, 0f), new Vector2(0.70f, 0.47f));			break;
    				case "wheel":		owner.menuCamera.Set(carParts.wheels[0].transform, 0.5f, new Vector2(45f, 0f), new Vector2(0.74f, 0.55f));		break;
    				case "spoiler":		owner.menuCamera.Set(carParts.spoiler.transform, 0.75f, new Vector2(180f, -30f), new Vector2(0.69f, 0.4f));	break;
    				case "decal": 

									// The framing differs only when a non-zero decal has no
									// "decals/decal_N" resource, the same case in which
									// UpdateButtonsAndStats shows the decal color list.
									if(items[selectedIdx].partIdx != 0 && Resources.Load("decals/decal_" + items[selectedIdx].partIdx) == null)								
										owner.menuCamera.Set(vehicle.transform, 1.35f, new Vector2(130f, 0f), new Vector2(0.68f, 0.57f));	
									else															
										owner.menuCamera.Set(vehicle.transform, 1.35f, new Vector2(130f, 0f), new Vector2(0.68f, 0.54f));	
									
									break;
    				case "spoilerColor":owner.menuCamera.Set(vehicle.transform, 1.35f, new Vector2(130f, 0f), new Vector2(0.50f, 0.54f));	break;
    				case "skinColor":	owner.menuCamera.Set(vehicle.transform, 1.35f, new Vector2(130f, 0f), new Vector2(0.50f, 0.54f));	break;
    				case "neon":		owner.menuCamera.Set(vehicle.transform, 1.35f, new Vector2(130f, 0f), new Vector2(0.50f, 0.54f));	break;
    				case "skid":		owner.menuCamera.Set(carParts.wheels[2].transform, 1.35f, new Vector2(134f, 56f), new Vector2(0.35f, 0.45f));	break;
    			}	
    		}
    		break;	
    		
    		case Blackboard.ScenarioType.WATER:
    		{
    			BoatParts boatParts = (BoatParts)vehicle;
    			switch(partName)
    			{
    				case "chassis":		owner.menuCamera.Set(boatParts.chassis.transform, 1.25f, new Vector2(100f, -60f), new Vector2(0.75f, 0.5f));		break;
    				case "engine":		owner.menuCamera.Set(boatParts.engine.transform, 0.36f, new Vector2(0f, 0f), new Vector2(0.72f, 0.45f));			break;
    				case "blade":		owner.menuCamera.Set(boatParts.blade.transform, 0.5f, new Vector2(45f, 0f), new Vector2(0.75f, 0.75f));		break;
    				case "spoiler":		owner.menuCamera.Set(boatParts.spoiler.transform, 0.95f, new Vector2(180f, -30f), new Vector2(0.73f, 0.4f));	break;
    				case "decal":		
    				
									if(items[selectedIdx].partIdx != 0 && Resources.Load("decals/decal_" + items[selectedIdx].partIdx) == null)								
										owner.menuCamera.Set(vehicle.transform, 1.35f, new Vector2(130f, 0f), new Vector2(0.75f, 0.69f));
									else															
										owner.menuCamera.Set(vehicle.transform, 1.35f, new Vector2(130f, 0f), new Vector2(0.75f, 0.60f));
    				
									break;
    				case "spoilerColor":owner.menuCamera.Set(vehicle.transform, 1.35f, new Vector2(130f, 0f), new Vector2(0.50f, 0.60f));	break;
    				case "skinColor":	owner.menuCamera.Set(vehicle.transform, 1.35f, new Vector2(130f, 0f), new Vector2(0.50f, 0.60f));	break;
    				case "skid":		owner.menuCamera.Set(vehicle.transform, 1.35f, new Vector2(130f, 0f), new Vector2(0.50f, 0.60f));	break;
    				case "neon":		owner.menuCamera.Set(vehicle.transform, 1.35f, new Vector2(130f, 0f), new Vector2(0.50f, 0.60f));	break;
    			}	
    		}
    		break;
		}

		//Si estas cambiando de item del mismo tipo de parte, no mover la camara
		if(lastIdx != -1 && items[lastIdx].category == items[selectedIdx].category && items[lastIdx].partName == items[selectedIdx].partName)
			owner.menuCamera.Angle = angle;

		if(category != Blackboard.ScenarioType.WATER) 
		{
			// Chassis and engine are shown with the vehicle raised on its jack; RestoreMesh lowers
			// it again.
			if(partName == "chassis" || partName == "engine")
				vehicle.GetComponent<CarJack>().direction = CarJack.Direction.Up;
		}

		if(items[selectedIdx].category != Blackboard.ScenarioType.WATER)
			skidMarks[(int)vehicle.category].SetActive(partName == "skid");
	}

	/// <summary>
	/// Hides every action control, then enables at most one of equip, skip, tier warning, buy or
	/// upgrade, and fills the three stat bars comparing the equipped setup with the previewed one.
	/// </summary>
	void UpdateButtonsAndStats()
	{
		VehicleParts vehicle = owner.carParts[(int)items[selectedIdx].category];
		string partName = items[selectedIdx].partName; 
		int partIdx = items[selectedIdx].partIdx; 

		owner.bottomBar.MarkItem(selectedIdx);

		buyButton.gameObject.SetActive(false);
		upgradeButton.gameObject.SetActive(false);
		equipButton.gameObject.SetActive(false);
		skipUpgradeButton.gameObject.SetActive(false);
		warningTier.gameObject.SetActive(false);
		// Stats are hidden for part kinds common to all vehicles.
		stats.SetActive(Array.IndexOf(VehicleSpecs.GetCommonAttributes(), partName) == -1);

		decalColorsScrollList.gameObject.SetActive(partName == "decal" && partIdx != 0 &&  Resources.Load("decals/decal_" + partIdx) == null);

		//Set car specs
		Blackboard.RaceConfig.CPUSettings actualCarSpecs, otherCarSpecs; 
		
		Dictionary<string, int> selectedParts = Blackboard.Instance.saveGame.selectedPart.GetParts(vehicle.category);
		actualCarSpecs = TRN2Utils.GetCarSpecs(vehicle.category, selectedParts);
			
		// The copy differs from the saved selection only in the previewed part kind, so the bars
		// show the effect of that one part.
		Dictionary<string, int> otherParts = new Dictionary<string, int>(selectedParts);
		//Hacer trampa para que todos los parametros no cambien, excepto el que se esta mostrando en la lista
		otherParts[partName] = partIdx;
		otherCarSpecs = TRN2Utils.GetCarSpecs(vehicle.category, otherParts);
				
		SaveGame.VehiclePartsStatus.Status status = Blackboard.Instance.saveGame.vehiclePartsStatus.Get(vehicle.category, partName, partIdx);
		VehicleSpecs.PartSpec partSpec = Blackboard.Instance.vehicleSpecs.GetPartSpec(vehicle.category, partName, partIdx);

		// An owned variant that is not the equipped one can only be equipped; buy, upgrade and
		// skip are shown only for the equipped or an unowned variant.
		if(status.GetLevel() > 0 && partIdx != selectedParts[partName])
		{
			equipButton.gameObject.SetActive(true);
		}
		else
		{
			// A stored level equal to the number of levels means fully upgraded, and then no buy
			// or upgrade control is shown.
			if(status.GetLevel() != partSpec.levels.Count) 
			{
				if(status.IsBeingDelivered())
				{
					// While a delivery is pending, the skip button gets the delivery date and the
					// skip cost of the next level.
					skipUpgradeButton.Set(status.deliveryDate, partSpec.GetLevel(status.GetLevel() + 1).cost.skip);
				}
				else
				{
					VehicleSpecs.PartSpec.Level	partLevel = partSpec.GetLevel(status.GetLevel() + 1);
					if(partLevel.tier > Blackboard.Instance.saveGame.careerProgression.GetHighestTier())
					{
						string warningText = LocalizationManager.getInstance().GetText("CAR_LOCKED_BY_TIER");
						// The % in the localized text becomes the tier plus one, so tier 2 is
						// shown as 3.
						warningText = warningText.Replace("%", string.Empty + (partLevel.tier + 1)); 
						
						warningTier.SetText(warningText);
						warningTier.gameObject.SetActive(true);
					}
					else if(status.GetLevel() == 0)
					{
						buyButton.Set(partLevel.cost.prize1, partLevel.cost.prize2);	
					}
					else
					{
						upgradeButton.Set(partLevel.cost.prize1, partLevel.cost.prize2);

						// An upgrade preview adds the difference between the next and current
						// level. Example: speed 10 at level 2 and 14 at level 3 adds 4 to the
						// previewed speed bar.
						otherCarSpecs.speed += partSpec.GetLevel(status.GetLevel()+1).speed - partSpec.GetLevel(status.GetLevel()).speed;
						otherCarSpecs.accel += partSpec.GetLevel(status.GetLevel()+1).acceleration - partSpec.GetLevel(status.GetLevel()).acceleration;
						otherCarSpecs.stiffness += partSpec.GetLevel(status.GetLevel()+1).handling - partSpec.GetLevel(status.GetLevel()).handling;
					}
				}
			}
		}
	
		speedBar.Set(actualCarSpecs.speed, otherCarSpecs.speed);
		accelBar.Set(actualCarSpecs.accel, otherCarSpecs.accel);
		handlingBar.Set(actualCarSpecs.stiffness, otherCarSpecs.stiffness);	

		this.partName.SetText(partSpec.name); 
	}

	/// <summary>
	/// Picks the setter matching the part name for a car or a boat; a name with no setter for that
	/// vehicle type, such as blade on a car, leaves method null and changes nothing.
	/// </summary>
	void UpdatePart(VehicleParts _selectedCar, string _partName, int _idx)
	{
		Action<int> method = null;

		if(_selectedCar.GetComponent<CarParts>())
		{
			CarParts carParts = (CarParts)_selectedCar;
			switch(_partName)
			{
				case "chassis":			method = carParts.SetChassis;		break;
				case "engine":			method = carParts.SetEngine;		break;
				case "skin":			method = carParts.SetSkin;			break;
				case "wheel":			method = carParts.SetWheels;		break;
				case "spoiler":			method = carParts.SetSpoiler;		break;
				case "decal":			method = carParts.SetDecal;			break;
				case "skinColor":		method = carParts.SetSkinColor;		break;
				case "spoilerColor":	method = carParts.SetSpoilerColor;	break;
				case "skid":			method = carParts.SetSkidColor;		break;
				case "neon":			method = carParts.SetNeonColor;		break;
			}
		}
		else if(_selectedCar.GetComponent<BoatParts>())
		{
			BoatParts boatParts = (BoatParts)_selectedCar;
			switch(_partName)
			{
				case "chassis":			method = boatParts.SetChassis;		break;
				case "engine":			method = boatParts.SetEngine;		break;
				case "blade":			method = boatParts.SetBlade;		break;
				case "spoiler":			method = boatParts.SetSpoiler;		break;
				case "decal":			method = boatParts.SetDecal;		break;
				case "skinColor":		method = boatParts.SetSkinColor;	break;
				case "spoilerColor":	method = boatParts.SetSpoilerColor;	break;
				case "skid":			method = boatParts.SetSkidColor;	break;
				case "neon":			method = boatParts.SetNeonColor;	break;
			}

		}

		if(method != null)
		{
			method(_idx);

			// Posicionar la nueva parte al suelo (a excepcion del blade de un boat), porque cada parte tiene perspectivas distintas y no estan alineadas la misma
			if(_selectedCar.category != Blackboard.ScenarioType.WATER) 
			{
				Bounds bounds = TRN2Utils.GetBounds(_selectedCar.gameObject); 
				// Moves the vehicle so the bottom of its combined bounds sits at its category
				// pivot's height. Example: bounds center y 1.2 and size y 2 give a bottom of 0.2;
				// with the pivot at 0 the vehicle moves down by 0.2.
				_selectedCar.transform.Translate(-Vector3.up * (bounds.center.y - bounds.size.y / 2f - owner.carPivots[(int)_selectedCar.category].transform.position.y));
			}
			
			if(_partName == "neon")
			{
				int idx = (int)_selectedCar.category;
				// The shadow flash takes its color from the vehicle's neon index as left by the
				// setter just called.
				shadows[idx].GetComponent<FlashColorEffect>().Set(TRN2Utils.neonColorsArray[_selectedCar.neon]);
				if(idx == (int)Blackboard.ScenarioType.WATER) //si es un boat
					boatSupportShadow.GetComponent<FlashColorEffect>().Set(TRN2Utils.neonColorsArray[_selectedCar.neon]);
			}
			
			if(_partName == "skid" && _selectedCar.category != Blackboard.ScenarioType.WATER)
			{
				int idx = (int)_selectedCar.category;
				// Skid marks are tinted from the shared color array by the vehicle's skid index.
				skidMarks[idx].renderer.material.SetColor("_Color", TRN2Utils.colorsArray[_selectedCar.skid]);
			}
		}
	}

	public override void OnOptionClicked(int _idx, Transform _option)
	{
		SelectItem(_idx);
	}

	//Cuando equipado un item
	public void OnEquipClicked(BoundingBoxButton _button)
	{
		// Saves the choice before the refresh calls, so the equip button hides and the equipped
		// icon moves to this item.
		Blackboard.Instance.saveGame.selectedPart.Set(items[selectedIdx].category, items[selectedIdx].partName, items[selectedIdx].partIdx); 
		Blackboard.Instance.Save(); 

		SoundManager.Instance.Play2DSound(itemEquippedFx);
		// Effects start at the camera target, which SelectItem pointed at the previewed part.
		ParticleSystem particles = PoolManager.Get(sparkParticles, owner.menuCamera.target.position, Quaternion.Euler(0f, 0f, 0f)).GetComponent<ParticleSystem>();
		particles.gameObject.SetActive(true);

		UpdateButtonsAndStats();
		RefreshButtons();
	}
	
	//Cuando compras una parte o le das upgrade
	//Chequea si tienes saldo, y si tienes te descuenta y compras la parte
	public void OnBuyClicked(int _currencyType)
	{
		SaveGame.VehiclePartsStatus.Status 	status = Blackboard.Instance.saveGame.vehiclePartsStatus.Get(items[selectedIdx].category, items[selectedIdx].partName, items[selectedIdx].partIdx); 
		VehicleSpecs.PartSpec partSpec = Blackboard.Instance.vehicleSpecs.GetPartSpec(items[selectedIdx].category, items[selectedIdx].partName, items[selectedIdx].partIdx);
		// The price is that of the level one above the stored one, so level 0 buys level 1.
		VehicleSpecs.Cost cost = partSpec.GetLevel(status.GetLevel() + 1).cost;
		
		//Check user funds and process payment 
		bool isAbleToPurchase = false;
		
		if(_currencyType == 0) 
		{
			if(Blackboard.Instance.saveGame.money >= cost.prize1) //Check if the user can afford it
			{
				Blackboard.Instance.saveGame.money -= cost.prize1; //Charge!
				
				//Ok, you are rich, let's go ahead
				isAbleToPurchase = true;
			}
			else
				TRN2Utils.ShowCoinsPopUp(0);
		}
		else
		{
			if(Blackboard.Instance.saveGame.money2 >= cost.prize2) //Check if the user can afford it
			{
				Blackboard.Instance.saveGame.money2 -= cost.prize2; //Charge!
				
				//Ok, you are rich, let's go ahead
				isAbleToPurchase = true;
			}
			else
				TRN2Utils.ShowCoinsPopUp(1);
		}

		
		if(isAbleToPurchase) //User bought a part!
		{
			AdsMe();
			
			Blackboard.Instance.saveGame.upgragesCount++;
			TRN2Analytics.LogUpgradePurchasedEvent(items[selectedIdx].category, items[selectedIdx].partName, items[selectedIdx].partIdx, _currencyType == 0);
			if(items[selectedIdx].IsCustomization()) 
				TRN2Analytics.LogCustomizationPurchasedEvent(items[selectedIdx].category, items[selectedIdx].partName, items[selectedIdx].partIdx, _currencyType == 0);

			// Raises the stored level by one, which turns a purchase of an unowned part into
			// ownership and an upgrade into the next level.
			status.level++; //upgrade part!
			owner.barTop.workshopButton.Refresh();

			//Le ponemos fecha de entrega a la parte.
			if(_currencyType == 0)
			{
				// Only currency 0 can start a delivery; the delay, in seconds, is read from the
				// new level. Example: a delay of 3600 sets delivery one hour from now, stored as
				// ticks.
				int delay = partSpec.GetLevel(status.GetLevel()).cost.delay;
				if(delay != 0)
				{
					TimeSpan span = new TimeSpan(0, 0, delay);
					status.deliveryDate = DateTime.Now.Add(span).Ticks; 
					owner.deliveryManager.Refresh();
				}
			}
			// With no pending delivery, the bought part is equipped at once.
			if(status.deliveryDate == 0) //Si no es una parte que hay que entregarla (ej pagas ese dia) la equipamos
				Blackboard.Instance.saveGame.selectedPart.Set(items[selectedIdx].category, items[selectedIdx].partName, items[selectedIdx].partIdx); 

			SoundManager.Instance.Play2DSound(itemBoughtFx);
			ParticleSystem particles = PoolManager.Get(boughtParticles, owner.menuCamera.target.position - Vector3.up*0.25f, Quaternion.Euler(90f, 0f, 0f)).GetComponent<ParticleSystem>();
			particles.gameObject.SetActive(true);
			
			// UI is rebuilt from the changed status before Save writes the new money, level and
			// selection.
			UpdateButtonsAndStats();
			RefreshButtons();
			
			Blackboard.Instance.Save();
		}
	}
	
	public void OnSkipClicked()
	{
		// On video completion the loading pop-up is dismissed and UnlockNow runs; the other
		// callback only dismisses the pop-up.
		AnalyticsManager.LogEvent("VideoClicked:UpgradeWaitTime");
		
		LoadingPopUp loading = TRN2Utils.ShowLoadingPopUp("Loading...");
		FyberManager.Instance.LoadVideoReward( () => {
			AnalyticsManager.LogEvent("VideoCompleted:UpgradeWaitTime");

				loading.Dismiss( delegate { } );
				UnlockNow();

		}, () => {

				loading.Dismiss( delegate { } );

		} );
	}
	
	/// <summary>
	/// A watched video moves the delivery date of the selected part five minutes earlier, then
	/// refreshes the delivery manager and the UI and saves.
	/// </summary>
	private void UnlockNow()
	{
		SaveGame.VehiclePartsStatus.Status 	status = Blackboard.Instance.saveGame.vehiclePartsStatus.Get(items[selectedIdx].category, items[selectedIdx].partName, items[selectedIdx].partIdx); 

		//rebajarle 5 minutos de delay a la part
		DateTime deliveryDate = new DateTime(status.deliveryDate);
		status.deliveryDate = deliveryDate.AddMinutes(-5).Ticks; //Asi si pasa del tiempo manualmente tendra el tiempo de entrega correcto
		owner.deliveryManager.Refresh(); 
		
		// The part is equipped here only when the delivery date ends up at zero or less.
		if(status.deliveryDate <= 0) //Si no es una parte que hay que entregarla (ej pagas ese dia) la equipamos
		{
			SoundManager.Instance.Play2DSound(itemBoughtFx);
			Blackboard.Instance.saveGame.selectedPart.Set(items[selectedIdx].category, items[selectedIdx].partName, items[selectedIdx].partIdx);
		}
		
		UpdateButtonsAndStats();
		RefreshButtons();

		Blackboard.Instance.Save();
	}

	public void OnDecalColorClicked(UIControl _button)
	{
		// The button's scroll list index is also its color index, as set in Init, and is stored
		// under the decalColor part name.
		int idx = decalColorsScrollList.GetIndex(_button);
		owner.selectedCar.SetDecalColor(idx); 
		Blackboard.Instance.saveGame.selectedPart.Set(owner.selectedCar.category, "decalColor", idx);
	}

	/// <summary>
	/// Fired by the skip button's timer, so the skip control gives way to whatever the updated
	/// status allows.
	/// </summary>
	public void OnDeliverDateReached()
	{
		UpdateButtonsAndStats();
	}

	//OVERRIDE
	public override void OnBackClicked(BoundingBoxButton _button)
	{
		// Customization parts return to the customize screen; other parts make the vehicle of the
		// item's category the selected car and return to the main workshop screen.
		if(items[selectedIdx].IsCustomization())
			owner.fsm.ChangeState(owner.stateWorkshopCustomizeCar);
		else
		{
			owner.selectedCar = owner.carParts[(int)items[selectedIdx].category];
			owner.fsm.ChangeState(owner.stateWorkshop);
		}
	}

	public override void Exit()
	{
		//Bajarle altura a los botones para el pooler de decals nada mas.
		if(items[selectedIdx].partName == "decal")
		{
			foreach (Transform button in buttonsNode) 
				button.transform.Translate(0f, -80f, 0f);
		}
	
		options = null;

		base.Exit();
		// Reverts the previewed part to the equipped one before leaving.
		RestoreMesh();

		TRN2Utils.ReturnAllPoolObjects(lockPrefab);
		TRN2Utils.ReturnAllPoolObjects(equippedIconPrefab);
		TRN2Utils.ReturnAllPoolObjects(purchasablePrefab);
		TRN2Utils.ReturnAllPoolObjects(defaultBorder); 

		// Frees assets no longer referenced once the thumbnails and markers are released.
		Resources.UnloadUnusedAssets();

		options = null;
	}

	/// <summary>
	///     Calls interstitial ad 
	/// </summary>
	public void AdsMe()
	{
		MyAdsManager.Instance.ShowAds(eMyAdsTypes.INTERSTITIAL);
	}
}
