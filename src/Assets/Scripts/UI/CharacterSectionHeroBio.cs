/*
 * Hero biography section of the character page: it shows the selected hero's name, description,
 * portrait and banner. It fills them when it is enabled and again on each
 * "characterUICharacterSelect" event. Visibility is the GameObject's active state, and focus and
 * input hooks do nothing here.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;

namespace BC
{
    public class CharacterSectionHeroBio : UIBehaviour, ICharacterPageSection
    {
        public AirshipUIContainer uiContainer { get; private set; }

        private TextMeshProUGUI nameLabel {get;set;}
        private TextMeshProUGUI bioText {get;set;}
        private Image heroImage {get;set;}
        private Image heroImageBG {get;set;}

        public bool visible
        {
            get
            {
                return this.gameObject.activeSelf;
            }
            set
            {
                this.gameObject.SetActive(value);
            }
        }

        public CharacterPageUI.CharacterPageSection section
        {
            get
            {
                return CharacterPageUI.CharacterPageSection.HeroBio;
            }
        }

        public FighterStats selectedHero
        {
            get
            {
                return CharacterPageUI.Instance.selectedHero;
            }
        }
        protected override void Awake()
        {
            base.Awake();

            this.uiContainer = this.GetComponent<AirshipUIContainer>();

            // All four children must exist by these names, since GetComponent is called on each
            // lookup result without a check.
            this.heroImage = this.gameObject.FindChildByName("HeroImage", true).GetComponent<Image>();
            this.heroImageBG = this.gameObject.FindChildByName("HeroImageBG", true).GetComponent<Image>();
            this.nameLabel = this.gameObject.FindChildByName("NameLabel", true).GetComponent<TextMeshProUGUI>();
            this.bioText = this.gameObject.FindChildByName("BioText", true).GetComponent<TextMeshProUGUI>();
        }

        protected override void Start()
        {
            base.Start();

            // Removed again in OnDestroy, so a destroyed section no longer receives hero changes.
            SimpleEventSystem.Instance.RegisterEventListener("characterUICharacterSelect", OnCharacterChanged);
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            Populate();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            SimpleEventSystem.Instance.DeregisterEventListener("characterUICharacterSelect", OnCharacterChanged);
        }


        public void TakeFocus()
        {

        }

        public void RegisterPageInputEvents(AirshipUIContainer container)
        {

        }

        public void DeegisterPageInputEvents(AirshipUIContainer container)
        {

        }

        private void OnCharacterChanged(GenericContainer data)
        {
            Populate();
        }

        /// <summary>
        /// With no selected hero nothing is written, so the previous hero's text and images stay on
        /// screen. Both images come from the story actor record looked up by the hero record's id
        /// in lower case.
        /// </summary>
        private void Populate()
        {
            if(this.selectedHero != null)
            {
                this.nameLabel.text = this.selectedHero.record.name;
                this.bioText.text = this.selectedHero.record.description;

                this.heroImageBG.sprite = StoryActorRecord.Find(this.selectedHero.record.id.ToLower()).portrait;
                this.heroImage.sprite = StoryActorRecord.Find(this.selectedHero.record.id.ToLower()).bookBioBanner;
            }
        }
    }
}
