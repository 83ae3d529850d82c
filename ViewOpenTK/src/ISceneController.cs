using System;
using System.Collections.Generic;
using FramePoint;
using MathLib;
using ViewOpenTK.Model3D;

namespace ViewOpenTK
{
    public enum MouseReactionEnum
    {
        Interaction,
        SelectionSingle,
        SelectionMulti
    }

    public enum PickingMode
    {
        None,
        Point,
        Vertex,
        Triangle,
        Polygon
    }

    public enum MouseMode
    {
        Standard,
        Panning,
        Zooming,
        Rotating
    }

    /// <summary>
    /// Контроллер сцены
    /// </summary>
    public interface ISceneController: IDisposable
    {
        /// <summary>
        /// Родительский элемент упарвления 3d моделью
        /// </summary>
        ViewControl ParentControl { get; set; }
        /// <summary>
        /// Добавляет модель, возвращает id
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        int AddModel(IModel model);
        /// <summary>
        /// Получить модель по id
        /// </summary>
        /// <param name="modelId"></param>
        /// <returns></returns>
        IModel GetModel(int modelId);
        /// <summary>
        /// Удалить модель
        /// </summary>
        /// <param name="modelId"></param>
        void RemoveModel(int modelId);
        /// <summary>
        /// Очистка резурсов
        /// </summary>
        void Clean();
   
        /// <summary>
        /// Все модели, упорядоченные по возростанию цвета.
        /// </summary>
        List<IModel> GetModelsOrderedByColor();

        /// <summary>
        /// Грани для сцены.
        /// </summary>
        BoundingBox GetSceneBoundingBox();

        /// <summary>
        /// Активно  манипулирование отображением объектов
        /// </summary>
        bool IsInteraction { get; }
    
        /// <summary>
        /// Выделение элементов
        /// </summary>
        DrawingMode PickingType { get; set; }

        /// <summary>
        /// Текущий режим выделения.
        /// </summary>
        PickingMode PickingMode { get; set; }

        /// <summary>
        /// Текущий объект выделения обладает стабильными id
        /// </summary>
        TriangleSetModel CurrentPickableObject { get; set; }

       /// <summary>
       /// Применение выбора элемента в текущем pickableObject
       /// </summary>
       /// <param name="selectedObjectId"></param>
       /// <returns>Выбрана ли модель?</returns>
        bool ApplyPicking(uint selectedObjectId);

       /// <summary>
       /// Применение выбора элемента в текущем pickableObject с учётом положения мыши
       /// </summary>
       /// <param name="selectedObjectId"></param>
       /// <param name="mouseX"></param>
       /// <param name="mouseY"></param>
       /// <returns>Выбрана ли модель?</returns>
        bool ApplyPicking(uint selectedObjectId, int mouseX, int mouseY);
    }
}
