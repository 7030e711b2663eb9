/*
 * Loads levels from the shapes array and keeps the current index in PlayerPrefs under
 * TAG_LEVEL_INDEX. Level changes go through InvokeLevelUnload: OnLevelUnload listeners register
 * their own exit work, and ShapeLoadRoutine starts only after all of it has reported finished. The
 * routine raises OnBeforeLevelLoad, builds a new shape or repositions the current one, regenerates
 * the shadow for a new shape, then raises OnPreLevelLoaded and OnNewLevelLoaded. Tip.OnFinish
 * advances and saves the index, so the next load builds the following shape.
 */
namespace ShapeWalker
{
    using Editor;

    using HetiUtils.Management;

    using System;
    using System.Collections.Generic;
    using System.Collections;
    using System.Linq;
    using ShapeWalker.Managers;



    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>
    /// Management of shapes
    /// </summary>
    public class ShapeManager : MonoBehaviour
    {
        #region Constants
        public const float UNLOAD_TIME = 0.75f;
        #endregion

        /// <summary>
        /// Each listener gets a callback to call when its exit work ends and a function to register
        /// the action that starts that work.
        /// </summary>
        public delegate void LevelUnloadEventHandler(Action finishCallback, Action<Action> addSubcaller);

        /// <summary>
        /// Неймы по цвету
        /// </summary>
        public enum ColorName
        {
            SHAPE_INTERNAL,
            SHAPE_RAW
        }

        /// <summary>
        /// Для тэгов
        /// </summary>
        public const string TAG_LEVEL_INDEX = "ShapeWalker_LevelIndex";

        #region Events
        /// <summary>
        /// Если загружены все данные и можно считать что новуая фигура готова
        /// </summary>
        public static event Action OnNewLevelLoaded = () => { };

        /// <summary>
        /// Тригерится перед загрузкой всех платфрм игрока и конца
        /// </summary>
        public static event Action OnPreLevelLoaded = () => { };

        /// <summary>
        /// Отработает при загрузке новый или нет
        /// </summary>
        public static event Action OnBeforeLevelLoad = () => { };

        /// <summary>
        /// Нужен shapemanager для установки своего
        /// </summary>
        public static event Action<ShapeManager> RequireInstance = (a) => { };

        public static event LevelUnloadEventHandler OnLevelUnload = (a, b) => { };
        #endregion

        #region Members

        [SerializeField] private Shape shape;
        [SerializeField] private ShapeData[] shapes;
        [SerializeField] private ShadowCamera shadowCam;
        [SerializeField] private Material shapeMaterial;

        [SerializeField] private ShapeData testShape;

        /// <summary>
        /// lastShapeIndex records the shape last built, so ShapeLoadRoutine can tell a new level
        /// from a replay of the same one.
        /// </summary>
        private static int lastVisitedIndex = 0;
        private static int currentShapeIndex;
        private static int lastShapeIndex = 0;
        #endregion

        static ShapeManager()
        {
            // Runs once per type and demands one colour key for each ColorName value from
            // ManagerBase<Color>.
            ManagerBase<Color>.Demand(ManagerUnityHook.KeyCollectionFromEnum<ColorName>());
        }

        #region Public Accessors
        public ShapeData TestShape { set => testShape = value; }

        public static int CurrentShapeIndex => currentShapeIndex;

        /// <summary>
        /// Pairs each shape's Title with its index in the shapes array.
        /// </summary>
        public IEnumerable<KeyValuePair<string, int>> LevelNames => shapes.Select((s, i) => new KeyValuePair<string, int>(s.Title, i));

        #endregion

        /// <summary>
        /// Активировать переход к след уровню загрузкой выбранной фигуры
        /// </summary>
        public void LoadNextLevel()
        {
            InvokeLevelUnload();
        }

        /// <summary>
        /// Для мест
        /// </summary>
        public void ForceLoadNextLevel()
        {
            // Advancing the index first makes the following load build the next shape rather than
            // reload the current one.
            FinalizeLevel();
            LoadNextLevel();
        }

        /// <summary>
        /// Для мест
        /// </summary>
        public void ForceJumpLevel(int number)
        {
            // The number is stored and saved as given; LoadShape later uses it directly as an
            // index into shapes.
            currentShapeIndex = number;
            lastVisitedIndex = currentShapeIndex;
            PlayerPrefs.SetInt(TAG_LEVEL_INDEX, lastVisitedIndex);
            LoadNextLevel();
        }

        /// <summary>
        /// Событие свалил, контроллер
        /// </summary>
        private void InvokeLevelUnload()
        {
            // Each adder call increments callers and appends an invoker, and each finishAction
            // call decrements it. With two registered listeners, callers goes 2 → 1 → 0 and only
            // the last finish starts the load. If no listener calls adder, nothing here starts a
            // load.
            int callers = 0;

            Action invocation = () => { };

            Action<Action> adder = (invoker) =>
            {
                callers++;
                invocation += invoker;
            };

            Action finishAction = () =>
            {
                callers--;

                if (callers == 0)
                    StartCoroutine(ShapeLoadRoutine());
            };

            // Invokers run only after every listener has registered, so a listener that finishes
            // synchronously cannot drop the count to zero early.
            OnLevelUnload(finishAction, adder);
            invocation();
        }

        private void Awake()
        {
            Shape.Current = shape;

            // Static events are reset so that handlers left by an earlier instance are dropped.
            OnNewLevelLoaded = () => { };
            OnPreLevelLoaded = () => { };
            OnBeforeLevelLoad = () => { };
            OnLevelUnload = (a, b) => { };

            //Читаем индекс нашего уровня
            lastVisitedIndex = PlayerPrefs.GetInt(TAG_LEVEL_INDEX, 0);
            currentShapeIndex = lastVisitedIndex;
            lastShapeIndex = currentShapeIndex;
        }

        private void Start()
        {
            Tip.OnFinish += FinalizeLevel;
            StartCoroutine(ShapeLoadRoutine(true));
            RequireInstance(this);
            // RequireInstance is raised once with this instance and then cleared, so its
            // subscribers are called only once.
            RequireInstance = (a) => { };
        }

        private void FinalizeLevel()
        {
            // The index wraps around; with 5 shapes, index 4 advances to 0.
            currentShapeIndex = (currentShapeIndex + 1) % shapes.Length;
            lastVisitedIndex = currentShapeIndex;
            PlayerPrefs.SetInt(TAG_LEVEL_INDEX, lastVisitedIndex);
        }

        private IEnumerator ShapeLoadRoutine(bool forceReload = false)
        {
            // Decided before the first yield, so it compares against the index of the shape last
            // built.
            bool isNewShape = currentShapeIndex != lastShapeIndex || forceReload;

            yield return null;

            OnBeforeLevelLoad();

            SetShapeColor(ColorName.SHAPE_INTERNAL);

            if (isNewShape)
            {
                LoadShape();
            }
            else
            {
                ReloadCurrentShape();
            }

            yield return null;

            if (isNewShape)
            {
                // The shadow is rendered while the material shows the raw colour, and the internal
                // colour is restored afterwards.
                SetShapeColor(ColorName.SHAPE_RAW);
                shadowCam.GenerateShadow();

                SetShapeColor(ColorName.SHAPE_INTERNAL);
                yield return null;
            }

            OnPreLevelLoaded();
            OnNewLevelLoaded();

            // Recorded last, so a later reload with an unchanged index takes the
            // ReloadCurrentShape path.
            lastShapeIndex = currentShapeIndex;
        }

        private void SetShapeColor(ColorName color) => shapeMaterial.SetColor("_Color", ManagerBase<Color>.Get(color));

        private void LoadShape()
        {
            ShapeData data = shapes[currentShapeIndex];


            shape.Data = data;
            shape.CreateFromData();
            InitializeWalker();

            // Each placement is given its position in the Placements list as its index.
            for (int i = 0; i < shape.Placements.Count; i++)
                shape.Placements[i].Initialize(i);
        }

        private void ReloadCurrentShape()
        {
            InitializeWalker();
            shape.RepositionObjects();

            for (int i = 0; i < shape.Placements.Count; i++)
                shape.Placements[i].Initialize(i);
        }

        private void InitializeWalker()
        {
            Walker.Instance.ReInitialize(GetStartPosition(shape.StartPoint));
            Walker.Instance.Tip.GetComponent<Rigidbody2D>().simulated = false;
        }

        /// <summary>
        /// The walker starts 0.6 units from the start platform's middle, along the platform's up
        /// direction.
        /// </summary>
        private Vector2 GetStartPosition(Placement platform) => platform.Middle + ((Vector2)platform.transform.up * 0.3f * 2f);
    }
}
