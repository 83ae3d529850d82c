/*
 * Collection of map shots, each a MapItemConfiguration at a grid coordinate, with at most one shot
 * per (x, y) when added through Add. The bounding properties and the ComputeArea methods scan the
 * list on each call and report 1 for an empty list or an empty row or column. Mutations raise
 * ParameterChangedEvent, except that Add skips it for a duplicate and Clear skips it when the list
 * is already empty.
 */
using System.Collections.Generic;
using System.Linq;

namespace MiraNeoParameters
{
    public class MapShotsItem : ParameterBaseItem
    {
        protected List<MapItemConfiguration> _shots;

        /// <summary>
        /// Returns the live list, so callers that modify it bypass the duplicate check and raise no
        /// event.
        /// </summary>
        public List<MapItemConfiguration> Shots
        {
            get
            {
                return _shots;
            }
        }

        /// <summary>
        /// Smallest x over all shots; Right, Top and Bottom do the same with the largest x,
        /// smallest y and largest y, each giving 1 when empty.
        /// </summary>
        public int Left
        {
            get
            {
                if (_shots.Count == 0)
                {
                    return 1;
                }

                return _shots.Select(x => x.x).Min();
            }
        }

        public int Right
        {
            get
            {
                if (_shots.Count == 0)
                {
                    return 1;
                }

                return _shots.Select(x => x.x).Max();
            }
        }

        public int Top
        {
            get
            {
                if (_shots.Count == 0)
                {
                    return 1;
                }

                return _shots.Select(x => x.y).Min();
            }
        }

        public int Bottom
        {
            get
            {
                if (_shots.Count == 0)
                {
                    return 1;
                }

                return _shots.Select(x => x.y).Max();
            }
        }

        public MapShotsItem()
        {
            _shots = new List<MapItemConfiguration>();
        }

        /// <summary>
        /// Matches on coordinates only; the other fields are not compared.
        /// </summary>
        protected bool Contains(int x, int y)
        {
            return _shots.Exists((MapItemConfiguration o)
                => o.x == x && o.y == y);
        }
        
        #region interfaces

        public bool Exists(int positionX, int positionY)
        {
            return Contains(positionX, positionY);
        }

        /// <summary>
        /// Returns default(MapItemConfiguration) when no shot is at the coordinate.
        /// </summary>
        public MapItemConfiguration Get(int positionX, int positionY)
        {
            return _shots.Find((MapItemConfiguration o)
                => o.x == positionX && o.y == positionY);
        }

        #endregion

        public void Add(int x, int y, bool ovf, int velocity, int delay)
        {
            // A second shot at the same coordinate is dropped, without updating the stored one and
            // without an event.
            if (Contains(x, y))
            {
                return;
            }

            _shots.Add(new MapItemConfiguration()
            {
                x = x,
                y = y,
                overflow = ovf,
                computed_velocity = velocity,
                computed_delay = delay,
            });
            OnParameterChanged();
        }

        public void Remove(int x, int y)
        {
            // Raises the event even when nothing matched.
            _shots.RemoveAll((MapItemConfiguration o)
                => o.x == x && o.y == y);
            OnParameterChanged();
        }

        public void Clear()
        {
            if (_shots.Count == 0)
            {
                return;
            }

            _shots.Clear();
            OnParameterChanged();
        }

        /// <summary>
        /// Adopts the caller's list as the backing store without copying it or checking for
        /// duplicates; null instead clears the current list in place, which also empties any list
        /// handed in earlier.
        /// </summary>
        public void SetNewValue(List<MapItemConfiguration> list)
        {
            if (list == null)
            {
                _shots.Clear();
            }
            else
            {
                _shots = list;
            }
            OnParameterChanged();
        }

        /// <summary>
        /// Finds the x range of shots on row y in a single scan; with no shot on that row, l stays
        /// int.MaxValue and r stays 0, so the check below keeps 1 and 1. Example: shots (2, 3), (5,
        /// 3) and (4, 1) give left 2 and right 5 for y = 3.
        /// </summary>
        public void ComputeAreaX(int y, out int left, out int right)
        {
            left = 1;
            right = 1;

            if (_shots.Count == 0)
            {
                return;
            }

            int l = int.MaxValue;
            int r = 0;
            for (int i = 0; i < _shots.Count; i++)
            {
                if (_shots[i].y == y)
                {
                    int x = _shots[i].x;

                    if (l > x)
                    {
                        l = x;
                    }
                    if (r < x)
                    {
                        r = x;
                    }
                }
            }

            if (l <= r)
            {
                left = l;
                right = r;
            }
        }

        /// <summary>
        /// Same scan as ComputeAreaX for column x, giving the smallest and largest y, or 1 and 1
        /// when the column has none.
        /// </summary>
        public void ComputeAreaY(int x, out int top, out int bottom)
        {
            top = 1;
            bottom = 1;

            if (_shots.Count == 0)
            {
                return;
            }

            int t = int.MaxValue;
            int b = 0;
            for (int i = 0; i < _shots.Count; i++)
            {
                if (_shots[i].x == x)
                {
                    int y = _shots[i].y;

                    if (t > y)
                    {
                        t = y;
                    }
                    if (b < y)
                    {
                        b = y;
                    }
                }
            }

            if (t <= b)
            {
                top = t;
                bottom = b;
            }
        }
    }
}
