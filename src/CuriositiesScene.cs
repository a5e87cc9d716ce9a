/*
 * Shows a fixed list of curiosities one at a time, each with a title, a translated description, an
 * image and a narration sound. The index is static, so the scene reopens on the last item shown,
 * and Prev and Next wrap around both ends. The help button plays the current item's sound from the
 * curiosities folder.
 */
using Godot;

public class Curiosity {
	public string title;
	public string description;
	public string imagePath;
	public string soundPath;

	public Curiosity(string tit, string descr, string img, string sound) {
		title = tit;
		description = descr;
		imagePath = img;
		soundPath = sound;
	}
}

public class CuriositiesScene : BaseScene {
	private static readonly Curiosity[] curiosities = {
		new Curiosity("Angel Falls", "Angel_Falls_description", "places/angel_falls.png", "angel_falls.mp3"),
		new Curiosity("Mount Kilimanjaro", "Mount_Kilimanjaro_description", "places/mount_kilimanjaro.png", "mount_kilimanjaro.mp3"),
		new Curiosity("Great Barrier Reef", "Great_barrier_reef_description", "places/great_barrier_reef.png", "great_barrier_reef.mp3"),
		new Curiosity("Burj Khalifa", "Burj_Khalifa_description", "places/burj_khalifa.png", "burj_khalifa.mp3"),
		new Curiosity("Great Wall of China", "Great_wall_of_china_description", "places/great_wall_of_china.png", "great_wall_of_china.mp3"),
		new Curiosity("Cheetah", "Cheetah_description", "animals/cheetah.png", "cheetah.mp3"),
		new Curiosity("Camel", "Camel_description", "animals/camel.png", "camel.mp3"),
		new Curiosity("Kangaroo", "Kangaroo_description", "animals/kangaroo.png", "kangaroo.mp3"),
		new Curiosity("Elephant", "Elephant_description", "animals/elephant.png", "elephant.mp3"),
		new Curiosity("Giraffe", "Giraffe_description", "animals/giraffe.png", "giraffe.mp3"),
		new Curiosity("India", "India_description", "flags/india.png", "india.mp3"),
		new Curiosity("Russia", "Russia_description", "flags/russia.png", "russia.mp3"),
		new Curiosity("United States", "United_States_description", "flags/united_states.png", "united_states.mp3")
	};

	private AnimatedHelpButton animatedHelpButton;
	private Label titleLabel;
	private Label descriptionLabel;
	private Label countLabel;
	private TextureRect image;

	/// <summary>
	/// Static, so it is kept across scene instances; it must stay within 0 to Length-1, because
	/// ShowCurrentCuriosity indexes the array directly.
	/// </summary>
	private static int currentCuriosity = 0;

	public override void _Ready() {
		base._Ready();

		GetNode<TextureButton>("GuiLayer/ExitButton").Connect("pressed", this, "CloseScene");
		animatedHelpButton = GetNode<AnimatedHelpButton>("GuiLayer/HelpButton");
		animatedHelpButton.Connect("pressed", this, "OnHelpButtonClick");
		GetNode<TextureButton>("GuiLayer/PrevButton").Connect("pressed", this, "OnPrevClick");
		GetNode<TextureButton>("GuiLayer/NextButton").Connect("pressed", this, "OnNextClick");

		titleLabel = GetNode<Label>("GuiLayer/CuriosityPanel/TitleLabel");
		descriptionLabel = GetNode<Label>("GuiLayer/CuriosityPanel/DescriptionLabel");
		countLabel = GetNode<Label>("GuiLayer/CuriosityPanel/CountLabel");
		image = GetNode<TextureRect>("GuiLayer/CuriosityPanel/Image");

		// Must follow the node lookups above, since it writes to those labels and the image.
		ShowCurrentCuriosity();
	}

	private void ShowCurrentCuriosity() {
		Curiosity curiosity = curiosities[currentCuriosity];
		titleLabel.Text = curiosity.title;
		// The title is shown as stored, while only the description goes through translation.
		descriptionLabel.Text = TranslationServer.Translate(curiosity.description);
		image.Texture = GD.Load<Texture>("res://resources/" + curiosity.imagePath);
		// Shows the position counting from 1, e.g. index 0 of 13 shows 1/13.
		countLabel.Text = (currentCuriosity + 1).ToString() + "/" + curiosities.Length.ToString();
	}

	private void OnPrevClick() {
		currentCuriosity--;
		// Wraps from the first item to the last with a branch, because C# % can return a negative
		// number.
		if (currentCuriosity < 0) {
			currentCuriosity = curiosities.Length - 1;
		}
		ShowCurrentCuriosity();
	}

	private void OnNextClick() {
		// E.g. index 12 of 13 goes to 13 % 13 = 0.
		currentCuriosity = (currentCuriosity + 1) % curiosities.Length;
		ShowCurrentCuriosity();
	}

	private void OnHelpButtonClick() {
		Curiosity curiosity = curiosities[currentCuriosity];
		animatedHelpButton.PlaySpeakAnimation("curiosities/" + curiosity.soundPath);
	}
}
