// The start: does the host's part and no more. Unity would load the first scene of the build,
// DA2_logo, and run frames; scenes are not written, so each scene the code loads by name is
// registered here with its root scripts, as the scene would hold them.
using System;
using UnityEngine;

namespace Start
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Engine.RealTime = Array.IndexOf(args, "--fast") < 0;
            RegisterScenes();
            Engine.Boot(UIConst.Scene.LOGO);
            Engine.RunSeconds(1f);
            string line;
            while (!Engine.HasQuit && (line = Console.ReadLine()) != null)
            {
                if (!Engine.Command(line)) break;
                Engine.RunFrames(1);
            }
            return 0;
        }

        /// <summary>The scenes the code loads by name, with their root scripts.</summary>
        public static void RegisterScenes()
        {
            Engine.RegisterScene(UIConst.Scene.LOGO, () => UIRoot(Content(UIConst.Menu.STACK_TAG_LOGO, typeof(LogoController))));
        }

        /// <summary>The scene's interface: the UI manager, its camera and the camera's UI stack,
        /// which pushes the scene's own contents (StaticStackInfo) when it wakes.</summary>
        static UIStackManager UIRoot(params UIStackManager.StackInfo[] contents)
        {
            GameObject root = Engine.CreateObject("UIManager", typeof(UIManager));
            GameObject cam = Engine.CreateObject("UICamera", typeof(Camera));
            cam.transform.parent = root.transform;
            root.GetComponent<UIManager>().uiCameras = new[] { new EZCameraSettings { camera = cam.GetComponent<Camera>() } };
            GameObject stack = Engine.CreateObject("UIStack", typeof(UIStackManager));
            stack.transform.parent = cam.transform;
            var manager = stack.GetComponent<UIStackManager>();
            manager.StaticStackInfo = contents;
            foreach (UIStackManager.StackInfo info in contents)
                if (info.Obj != null) info.Obj.transform.parent = stack.transform;
            return manager;
        }

        /// <summary>A content the scene holds on its UI stack under the tag.</summary>
        static UIStackManager.StackInfo Content(string tag, Type script)
        {
            return new UIStackManager.StackInfo { Tag = tag, Obj = Engine.CreateObject(script.Name, script), PrefabName = "" };
        }
    }
}
