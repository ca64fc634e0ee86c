using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace XnInSightFramework
{
    /// <summary>
    /// A selection menu entry with a name, a title, and a normal and a selected image.
    /// </summary>
    class ChooserElement
    {
        string ImagePath = "";
        string ImageSelectedPath = "";
        internal string Name;
        internal string Title;
        internal Texture2D Image;
        internal Texture2D ImageSelected;

        internal ChooserElement(string Name, string Title) { 
            this.Name = Name;
            this.Title = Title;
            // Without image paths, both images are a single grey pixel at 0.7 alpha, slightly
            // lighter when selected.
            Image = new Texture2D(XnInSightGame.GetInstance().GraphicsDevice, 1, 1, false, SurfaceFormat.Vector4);
            Image.SetData<Vector4>(new Vector4[1] { new Vector4(0.4f, 0.4f, 0.4f, 0.7f) });
            ImageSelected = new Texture2D(XnInSightGame.GetInstance().GraphicsDevice, 1, 1, false, SurfaceFormat.Vector4);
            ImageSelected.SetData<Vector4>(new Vector4[1] { new Vector4(0.5f, 0.5f, 0.5f, 0.7f) });
        }

        internal ChooserElement(string Name, string Title, string ImagePath, string ImageSelectedPath)
        {
            this.Name = Name;
            this.Title = Title;
            this.ImagePath = ImagePath;
            // Image stays null here, which tells LoadContent to load both files.
            this.ImageSelectedPath = ImageSelectedPath;
        }
        
        //Normally we would implement the loading of images by making sure that an instance
        //of Initialise [at] always passes the Game.Content.Load object to make sure
        //that we won't get object errors. Unfortunately the entity class does
        //all that already without a possibility to conjure it so, what we did here
        //was creating a LoadContent user function that we call outside [at] the Initialise
        //and that gets as well a Game.Content passment.
        internal void LoadContent()
        {
            // Only path-built entries have a null Image. Both images are loaded together, and
            // later calls do nothing.
            if(Image == null)
            {
                Image = XnInSightGame.GetInstance().Content.Load<Texture2D>(ImagePath);
                ImageSelected = XnInSightGame.GetInstance().Content.Load<Texture2D>(ImageSelectedPath);
            }
        }
    }
}
