/*
 * Draws attention to main-menu buttons. For each button whose flash flag is set and which is
 * active in the hierarchy, it adds a small highlight sprite child named "icon" once and keeps it
 * enabled; when the flag is off, that sprite is disabled. Update runs this every frame and shows
 * the special offers sparkle container while the player has special offers. A repeating call every
 * second fades the menu button's icon to starColor and back to white, using wait to hold the white
 * phase.
 */
using UnityEngine;

public class GUIHighlightElements : MonoBehaviour {

   public GameObject inventory_btn,stats_btn,menu_btn,skills_btn,offers_btn;
   public GameObject SpecialOffersSparklyContainer;

   public Color starColor = Color.clear;
   public Color menuColor = Color.green;

   public bool editStar;
   public bool flash_menu, flash_inventory, flash_stats, flash_skills, flash_offers;
   /// <summary>
   /// menu_on through skills_on record that attachIcon has already run for that button, so each
   /// button gets only one icon child.
   /// </summary>
   private bool menu_on;
   private bool inventory_on;
   private bool stats_on;
   private bool skills_on;
   private bool offers_on;
   private bool menu_blink;
   private bool inventory_blink;
   private bool stats_blink;
   private bool skills_blink;
   private bool offers_blink;

   /// <summary>
   /// Seconds before iconFlash may fade the menu icon out again. It is set to 3 on each fade-out
   /// and held at 3 while flash_menu is off.
   /// </summary>
   public float wait;
   public float flashTime = 30.0f;

   private System.Timers.Timer time;
   private void Start(){

      wait = 3;

      // Calls iconFlash at once and then once per second.
      InvokeRepeating ("iconFlash", 0, 1);
   }

   private void performFlash(){
      if(flash_menu){
         if(menu_btn.gameObject.activeInHierarchy == true){
            if(!menu_on){
               attachIcon(menu_btn);
               menu_on = true;
            }
            // FindChild looks the icon up by name among the button's direct children, so this
            // relies on attachIcon naming it "icon".
            menu_btn.transform.FindChild("icon").GetComponent<UISprite>().enabled = true;         
         }
      }else if(menu_btn.transform.FindChild("icon")){
         menu_btn.transform.FindChild("icon").GetComponent<UISprite>().enabled = false;
      }

      if(flash_inventory){ 
         if(inventory_btn.gameObject.activeInHierarchy == true){
            if(!inventory_on){
               attachIcon(inventory_btn);  
               inventory_on = true;  
            }
            inventory_btn.transform.FindChild("icon").GetComponent<UISprite>().enabled = true;        
         }
      }else if(inventory_btn.transform.FindChild("icon")){
         inventory_btn.transform.FindChild("icon").GetComponent<UISprite>().enabled = false;
      }

      if(flash_stats){
         if(stats_btn.gameObject.activeInHierarchy == true){
            if(!stats_on){
               attachIcon(stats_btn);
               stats_on = true;
            }
            stats_btn.transform.FindChild("icon").GetComponent<UISprite>().enabled = true;        
         }
      }else if(stats_btn.transform.FindChild("icon")){
         stats_btn.transform.FindChild("icon").GetComponent<UISprite>().enabled = false;
      }

      if(flash_skills){
         if(skills_btn.gameObject.activeInHierarchy == true){
            if(!skills_on){
               attachIcon(skills_btn);
               skills_on = true;
            }
            skills_btn.transform.FindChild("icon").GetComponent<UISprite>().enabled = true;        
         }
      }else if(skills_btn.transform.FindChild("icon")){
         skills_btn.transform.FindChild("icon").GetComponent<UISprite>().enabled = false;
      }

   }

   /// <summary>
   /// While offers exist, each call toggles the offers button between the two flashButton argument
   /// sets, with offers_on as the toggle. Without offers, it always passes true, true and hides any
   /// icon child.
   /// </summary>
   private void flashOffers(){
      if(CGame.Instance.GetPlayer().CharacterData.CharacterDetails.specialOffers > 0){
         if(offers_on){
            offers_btn.GetComponent<UIButton>().flashButton(false,false,menuColor);
            offers_on = false;
         }else{
            offers_btn.GetComponent<UIButton>().flashButton(true,true,menuColor);
            offers_on = true;
         }
      }else{
         offers_btn.GetComponent<UIButton>().flashButton(true,true,menuColor);
         if(offers_btn.transform.FindChild("icon")){
            offers_btn.transform.FindChild("icon").GetComponent<UISprite>().enabled = false;
         }
      }
   }

   /// <summary>
   /// Creates the icon as a 0.3-scale UISprite child on the button's layer, using the atlas of the
   /// first UISprite under the button and depth 10. Its local position starts from the button's
   /// world position plus an offset from that sprite's size. For example, a 40-wide, 30-high sprite
   /// on a button other than "btnOptions" shifts it 12 right and 15 up.
   /// </summary>
   private void attachIcon(GameObject button){
      UISprite buttonSprite = button.GetComponentInChildren<UISprite>();
      int width = buttonSprite.width;
      int height = buttonSprite.height;

      GameObject newIcon = new GameObject("icon", typeof(UISprite));
      newIcon.transform.parent = button.transform;
      newIcon.layer = button.layer;
      newIcon.transform.localScale = button.transform.localScale;
      newIcon.transform.localScale = new Vector3(.3f,.3f,.3f);
      newIcon.transform.localPosition = button.transform.position;

      if(button.name == "btnOptions"){
         newIcon.transform.localPosition = new Vector3(newIcon.transform.localPosition.x + (width/2) + 22f,newIcon.transform.localPosition.y - (float)height + 10,
                                                       0);
      }else{
         newIcon.transform.localPosition = new Vector3(newIcon.transform.localPosition.x + 12f,newIcon.transform.localPosition.y + (height/2),
                                                       0);
      }

      UISprite icon = newIcon.GetComponent<UISprite>();
      icon.atlas = button.GetComponentInChildren<UISprite>().atlas;
      icon.spriteName = "Highlight_mainmenu_01";
      icon.depth = 10;
   }

   private void iconFlash(){

      if(menu_btn.transform.FindChild("icon")){
         if(!menu_blink){
            TweenColor tween = TweenColor.Begin(menu_btn.transform.FindChild("icon").gameObject,.5f,starColor);           
            wait = 3;    
            menu_blink = true;   
                   
         }else{
            TweenColor.Begin(menu_btn.transform.FindChild("icon").gameObject,.5f,Color.white);
            // After a fade to starColor, the icon is tweened back to white on each call until
            // Update has counted wait below zero. That keeps the icon white for at least three
            // seconds of flash_menu being on.
            if(wait < 0f){
               menu_blink = false;
            }
         }    
      }
   }

   private void detachIcon(GameObject button){
   }

   private void Update(){
      performFlash();

      // flash_offers is recomputed every frame from specialOffers, so any value set on it
      // elsewhere lasts only until the next frame.
      if(CGame.Instance.GetPlayer().CharacterData.CharacterDetails.specialOffers > 0){
         flash_offers = true;
      }else{
         flash_offers = false;
      }
        
      if (flash_offers) {
			if (!this.SpecialOffersSparklyContainer.activeSelf)
				this.SpecialOffersSparklyContainer.SetActive (true);
		} else if (this.SpecialOffersSparklyContainer.activeSelf) {
			this.SpecialOffersSparklyContainer.SetActive (false);
		}

		if (flash_menu) {
         wait -= Time.deltaTime;
      } else {
			wait = 3;
        }


   }

   private void Tween(){
      TweenColor.Begin(menu_btn.transform.FindChild("icon").gameObject,.5f,Color.clear);
   }
}
