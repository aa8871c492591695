/*
 * Runs a match-three board: a grid of cells, each holding a base, a cover and a gem, that matches
 * runs, removes them, drops gems down and refills the grid, with turns for a player and a bot.
 * Init builds the grid from three factories and calls MakeStable, which re-rolls gems until no run
 * of three exists. Each frame Update runs MachThree to queue runs into m_DestroyList, SetLatency
 * to delay them, and ClearField to collapse and refill columns once the delay ends. When the list
 * is empty and nothing moves, GetPossibleMoves lists every legal swap, which feeds the hint arrow
 * and the bot; with no swap left the grid is reset. PlayerAction and AiUpdate both swap through
 * Change, and the next Update's match scan takes over from there. m_Field, m_DestroyList,
 * m_PossibleMoves and the m_Init flag are shared by all of these, so Init must run before the
 * first Update.
 */
using UnityEngine;
using System.Collections.Generic;
using Assets.Script.Battle;
using Assets.Script.Tools;

namespace Elemental_Warlords.Battle
{
    public class Battle : IFieldMechanic
    {
        /// <summary>
        /// Rebuilt by GetPossibleMoves; a swap in which both gems form a run is recorded twice,
        /// once from each side.
        /// </summary>
        public List<PossibleMove> m_PossibleMoves;     //список возраятных ходов
        protected const float m_Offset = 60.0f;

        /// <summary>
        /// Set by a finished swap that should pass the turn; cleared by any run longer than three,
        /// so a four-or-more match keeps the turn.
        /// </summary>
        protected bool m_ChangePlayer;                  //смена игрока
        protected bool m_Compute;                       //вычисляемые функции
        protected bool m_AI_Enable;                     //включить бота                  
        protected bool m_GameOver;                      //конец игры
        protected bool m_MouseButtonDown;               //нажата левая кнопка 
        protected bool m_PlayerTurn;                    //ход игрока
        protected int m_Rows;                           //количество строк
        protected int m_Collums;                        //количество колонок
        protected float m_StepSize;                     //шаг ячейки
        /// <summary>
        /// Bot delay in seconds; counted down while the board is still and reset to 0.3 after each
        /// bot move.
        /// </summary>
        protected float m_WaitTime;                     //таймер 
        protected Cell[,] m_Field;                      //двумерный массив полей
        protected Gem m_Selected;                       //выбранный на поле камень
        protected Transform m_SelectEffect;             //эффект выделения
        protected Field m_FieldObj; //Объект поля
        protected DataHandler m_Handler;                //обработчик
        protected Vector3 m_StartFrom;                  //с какого элемента будем конструировать поле
        protected List<DestroyedGems> m_DestroyList;    //список камней к уничтожению
        protected FabricGem m_GemFabric;                //фабрика камней
        protected FabricCover m_CoverFabric;            //фабрика покрытия полей
        protected FabricBase m_BaseFabric;              //фабрика основ полей
        /// <summary>
        /// Number of cells that CheckCovers gives a locking cover after every full cover reset.
        /// </summary>
        public int BlockCount = 0;                      //количество заблокированных ячеек
        bool m_CoversInit = false;                      //делались ли 
        int m_Combo;
        public struct PossibleMove
        {
            public Gem m_Gem;     //элемент который можно подвинуть
            public MachResult m_Count;         //количество совпадений
            /// <summary>
            /// Number of axes with a run: 1 or 2 from the moved gem, plus 0 to 2 more when the gem
            /// it swaps with also matches, so the range is 1 to 4.
            /// </summary>
            public int m_Coeff;                //сила совпадения
            public int m_ToI, m_ToJ;           //Куда надо подвинуть 
        }
        /// <summary>
        /// False only inside MakeStable, so that moving gems still count in CmpGems and
        /// FindColumn/FindRow while freshly placed gems are falling into place.
        /// </summary>
        bool m_Init = false;       //проходил ли инициализацию массива

        /// <summary>
        /// 1 grows the arrow, -1 shrinks it, 0 holds it still or pulses it while a hint is wanted.
        /// </summary>
        int m_ShowArrow;            //показывать ли стрелочку-подсказку
        bool m_NeedShowArrow;       //нужно ли показывать стрелочку
        Vector3 m_ArrowPos;         //Положение стрелочки 
        bool m_NeedRotateArrow;     //Нужно ли поворачивать стрелку
        public float m_SinTime;     //параметры

        /// <summary>
        /// Gems waiting to be dropped in on the next refill; a stack, so the last one queued is
        /// placed first.
        /// </summary>
        Stack<Gem> m_NeedToCreate;          //Камни которие надо создать
        List<AudioSource> m_Breaks;         //Звуки разрушений
        int m_CurrentBreak;                 //текущий звук разрушения 
        bool m_DisableActions;              //отключить все действия для игрока
        TimeOut m_TimeOut;                  //Таймер для показа подсказки
        bool m_CanBreak;                    //остановить ли бросание камней
        /// <summary>
        /// Index of the next break sound in one cascade; reset to 0 once the board comes to rest.
        /// </summary>
        int m_BreaksCount;                  //количество разрушений

        /// <summary>
        /// Counts grid resets made in a row with no successful player swap; PlayerAction sets it
        /// back to 0.
        /// </summary>
        int m_ResetCount;                   //количество перезагрузок поля

        /// <summary>
        /// True while any gem on the grid is moving; refreshed by UpdateInMove and forced true
        /// while the mouse is held.
        /// </summary>
        bool m_InMove;
        AudioPool m_GemsFall;
        /// <summary>
        /// Throttles PlayGemFall; ticked at the top of Update even when the game is over.
        /// </summary>
        TimeOut m_FallTimer;

        /// <summary>
        /// Конструктор
        /// </summary>
        public Battle()
        {
            // Rows, columns and step size are only defaults; Init replaces them with the values
            // from the Field object.
            m_PlayerTurn = true;            //первый ход делает игрок
            m_Rows = 9;                     //9 строк и 9 стобцов элементов
            m_Collums = 9;
            m_StepSize = 1.1f;              //шаг 1.1 едицин
            m_WaitTime = 0.3f;              //таймер на 0.3 секунды
            m_StartFrom = new Vector3(0, 0, 0) ;
            m_DestroyList = new List<DestroyedGems>();
            m_GemFabric = new FabricGem();
            m_CoverFabric = new FabricCover();
            m_BaseFabric = new FabricBase();
            m_NeedToCreate = new Stack<Gem>();
            m_TimeOut = new TimeOut();
            m_InMove = true;
            m_FallTimer = new TimeOut();
            m_PossibleMoves = new List<PossibleMove>();
        }
        /// <summary>
        /// Сопоставление элементов (три в ряд)
        /// </summary>
        protected void MachThree()
        {
            // Every cell is scanned, so a run of three is found three times; DestroyColumn and
            // DestroyRow queue it only on the first find, when its gems are not yet flagged.
            for (int i = 0; i < m_Rows; i++)                            //сопоставление 3 элементов
            {
                for (int j = 0; j < m_Collums; j++)                     //сопоставление в столбец и в строках
                {
                    FindColumn(i, j);
                    FindRow(i, j);
                    Gem lv_Gem = m_Field[i, j].CellGem;

                    // A gem with IsDownActiv that reaches the bottom row is queued alone, once,
                    // and only when it has stopped moving.
                    if (i == m_Rows - 1 && lv_Gem.IsDownActiv)
                    {
                        if (!lv_Gem.NeedToDestroy && !lv_Gem.IsMove)
                        {
                            lv_Gem.NeedToDestroy = true;
                            DestroyedGems lvTmpGems = new DestroyedGems();
                            lvTmpGems.Add(lv_Gem);
                            m_DestroyList.Add(lvTmpGems);
                            DestroyStatic(i, j);
                        }
                    }
                }
            }
        }

        private bool CmpGems(Gem _Lh, Gem _Rh)
        {
            // Two gems join a run when the Gem == comparison holds, neither side is in latency,
            // and, in normal play only, the gem is not moving.
            return _Lh == _Rh &&
                (!m_Init || !_Lh.IsMove) &&
                !_Lh.InLatency();
        }

        protected void FindColumn(int _I, int _J)
        {
            Gem lvGem = m_Field[_I, _J].CellGem;
            // Precedence groups this as (m_Init && IsMove) || InLatency: a gem in latency never
            // starts a scan, and a moving gem is skipped only outside MakeStable.
            if (m_Init && lvGem.IsMove || lvGem.InLatency())
            {
                return;
            }
            Gem runKind = lvGem;
            int nextUpper = _I, runEnd = _I;

            // Walks up to the top of the run. While runKind is multi-react it is replaced by each
            // gem it matches, so the run takes the kind of the first non-multi-react gem met.
            for (int i = _I - 1; i >= 0 && CmpGems(m_Field[i, _J].CellGem, runKind); i--)
            {
                if (runKind.IsMultiReact())
                {
                    runKind = m_Field[i, _J].CellGem;
                }
                nextUpper = i;
            }
            // Counts down from the top of the run; runEnd is the lowest row reached.
            int runLength = 1;
            for (int i = nextUpper + 1; i < m_Rows && CmpGems(m_Field[i, _J].CellGem, runKind); i++)
            {
                if (runKind.IsMultiReact())
                {
                    runKind = m_Field[i, _J].CellGem;
                }
                runLength++;
                runEnd = i;
            }
            DestroyColumn(runLength, nextUpper, _J, runKind);

            //Проверка состояния элементов с объединением в многогранник
            if (lvGem.IsMultiReact() && runEnd <= _I)
            {
                // A multi-react gem can end one run and start another of a different kind. With a
                // column A A M B B and M at row 2 matching both kinds, the first pass finds rows 0
                // to 2 as A with runEnd 2, so this second pass counts downward from M and finds
                // rows 2 to 4 as B.
                nextUpper = _I;
                runKind = lvGem;
                runLength = 1;
                for (int i = nextUpper + 1; i < m_Rows && CmpGems(m_Field[i, _J].CellGem, runKind); i++)
                {
                    if (runKind.IsMultiReact())
                    {
                        runKind = m_Field[i, _J].CellGem;
                    }
                    runLength++;
                }
                DestroyColumn(runLength, nextUpper, _J, runKind);
            }
        }

        private void DestroyColumn(int _MachCount, int _StartI, int _J, Gem _DestroyAs)
        {
            // Runs shorter than three are ignored; a run of four or more clears m_ChangePlayer so
            // the mover keeps the turn.
            if (_MachCount >= 3)
            {
                if (_MachCount > 3)
                {
                    m_ChangePlayer = false;
                }
                DestroyedGems lvGems = new DestroyedGems();
                bool markedNew = false;
                for (int i = 0; i < _MachCount; i++)
                {
                    Gem g = m_Field[_StartI + i, _J].CellGem;
                    // Every gem of the run is told which kind it is destroyed as, the kind fixed
                    // by runKind, which matters when a multi-react gem is part of the run.
                    g.DestroyAS(_DestroyAs.GemName);
                    lvGems.Add(g);
                    if (!g.NeedToDestroy)
                    {
                        markedNew = true;
                        g.NeedToDestroy = true;
                    }
                    DestroyStatic(_StartI + i, _J);
                }
                // When every gem was already flagged by an earlier scan, no group is added, so the
                // same run is not queued and collected twice.
                if (markedNew)
                {
                    m_DestroyList.Add(lvGems);
                }
            }
        }

        protected void FindRow(int _I, int _J)
        {
            Gem lvGem = m_Field[_I, _J].CellGem;
            // Same scan as FindColumn, but along a row: lower column indices are walked first,
            // then the run is counted toward higher ones.
            if (m_Init && lvGem.IsMove || lvGem.InLatency())
            {
                return;
            }
            int nextLeft = _J, runEnd = _J;
            Gem runKind = lvGem;

            for (int i = _J - 1; i >= 0 && 
                CmpGems(m_Field[_I, i].CellGem, runKind);
                i--)
            {
                if (runKind.IsMultiReact())
                {
                    runKind = m_Field[_I, i].CellGem;
                }
                nextLeft = i;
            }

            int runLength = 1;
            for (int i = nextLeft + 1; i < m_Collums && 
                CmpGems(m_Field[_I, i].CellGem, runKind) ; i++)
            {
                if (runKind.IsMultiReact())
                {
                    runKind = m_Field[_I, i].CellGem;
                }
                runLength++;
                runEnd = i;
            }
            DestroyRow(runLength, _I, nextLeft, runKind);

            //Проверка состояния элементов с объединением в многогранник
            if (lvGem.IsMultiReact() && runEnd <= _J)
            {
                // A second count is made only when the scanned gem is multi-react and the first
                // run ended at or before its column.
                runLength = 1;
                for (int i = nextLeft + 1; i < m_Collums && CmpGems(m_Field[_I, i].CellGem, runKind); i++)
                {
                    if (runKind.IsMultiReact())
                    {
                        runKind = m_Field[_I, i].CellGem;
                    }
                    runLength++;
                }
                DestroyRow(runLength, _I, nextLeft, runKind);
            }
        }

        private void DestroyRow(int _MachCount, int _I, int _StartJ, Gem _DestroyAs)
        {
            // Mirrors DestroyColumn along a row, with the same rule for runs of four or more and
            // for already flagged gems.
            if (_MachCount >= 3)
            {
                if (_MachCount > 3)
                {
                    m_ChangePlayer = false;
                }
                DestroyedGems lvGems = new DestroyedGems();
                bool markedNew = false;
                for (int i = 0; i < _MachCount; i++)
                {
                    Gem g = m_Field[_I, _StartJ + i].CellGem;
                    g.DestroyAS(_DestroyAs.GemName);
                    lvGems.Add(g);
                    if (!g.NeedToDestroy)
                    {
                        markedNew = true;
                        g.NeedToDestroy = true;
                    }
                    DestroyStatic(_I, _StartJ + i);
                }
                if (markedNew)
                {
                    m_DestroyList.Add(lvGems);
                }
            }
        }
        /// <summary>
        /// Проверка есть ли сопоставление с таким камнем
        /// </summary>
        protected MachResult CanMach(Gem _Selected, int _I, int _J)
        {
	        // Answers whether _Selected would form a run if it were placed at (_I, _J); outside
	        // the grid both counts are 0.
	        if (_I >= 0 && _J >= 0 && _I < m_Rows && _J < m_Collums)		//Проверка границ поля m_Rows и m_Collums (количество строк и столбцов)
	        {
	            return new MachResult(CheckRow(_Selected, _I, _J), CheckColumn(_Selected, _I, _J));
	        } 
	        else 
	        {
	            return new MachResult(0, 0);
	        }
        }
        /// <summary>
        /// Проверка сопоставляемости элемента с ячейками в столбец
        /// </summary>
        protected int CheckColumn(Gem _Selected, int _I, int _J)
        {
	        // Treats the gem at (_I, _J) as replaced by _Selected. For example, moving X from
	        // (4,2) up to (3,2) with X at (2,2) and (1,2): the upward walk stops at row 1, the
	        // downward count takes rows 2 and 3, then stops at row 4, X's own cell, so the result
	        // is 3.
	        int nextUpper = _I;									                    //до какого столбца проходили
            Gem runKind = _Selected;		                                            //получаем информацию о типе и состоянии камня

            int lvStep;
            Gem TestGem;
            for (lvStep = 1; _I - lvStep >= 0; lvStep++)
            {
                TestGem = m_Field[_I - lvStep, _J].CellGem;
                // The cell _Selected comes from is never counted, because after the swap it holds
                // the other gem.
                if (TestGem.j == _Selected.j && TestGem.i == _Selected.i)
                {
                    break;
                }

                if (m_Field[_I - lvStep, _J].CellGem == runKind && !m_Field[_I - lvStep, _J].CellGem.InLatency() && !TestGem.IsMove)
                {
                    nextUpper = _I - lvStep;
                    if(runKind.IsMultiReact())
                    { runKind = TestGem; }
                }
                else
                {
                    break;
                }

            }
	        int lvRunLength = 1;										//доходим до следующих ряд 
            int runEnd = nextUpper;								//после того как последовательность закончилась проверяем правую сторону

            for (int i = 1; nextUpper + i < m_Rows; i++)
	        {
                TestGem = m_Field[nextUpper + i, _J].CellGem;
                if (TestGem.j == _Selected.j && TestGem.i == _Selected.i)
                {
                    break;
                }
                // The target cell is counted whatever gem it holds, since that gem is the one
                // being swapped out, but it still must not be moving or in latency.
                if (TestGem == runKind || nextUpper + i == _I)
		        {
                    if (!TestGem.InLatency() && !TestGem.IsMove)
                    {
                        ++lvRunLength;
                        runEnd = nextUpper + i;
                        // Once the target cell is counted, runKind is left unchanged, because the
                        // gem in that cell is the one being moved away.
                        if (nextUpper + i == _I)                                        //если мы дошли до элемента-источника, то защищаем от измений
                        {
                            continue;
                        }
                        if (runKind.IsMultiReact())
                        {
                            runKind = TestGem;
                        }
                        continue;
                    }
		        } 
		        break;
	        }
            //Проверка на многогранник
            int multiRunLength = 1;

            // Second count for a multi-react _Selected, from the target cell downward only, so it
            // can start a run of another kind below.
            if (_Selected.IsMultiReact() && runEnd <= _I)
            {
                nextUpper = _I; runKind = _Selected;
                for (int i = 1; nextUpper + i < m_Rows; i++)
                {
                    Gem g = m_Field[nextUpper + i, _J].CellGem;
                    if (g.j == _Selected.j && g.i == _Selected.i)
                    {
                        break;
                    }
                    if (g == runKind || nextUpper + i == _I)
                    {
                        if (!g.InLatency() && !g.IsMove)
                        {
                            ++multiRunLength;
                            if (nextUpper + i == _I)   //если мы дошли до элемента-источника, то защищаем от измений
                            {
                                continue;
                            }
                            if (runKind.IsMultiReact() && !g.IsMultiReact())
                            {
                                runKind = g;
                            }
                            continue;
                        }
                    }
                    break;
                }
            }
            // The longer of the two counts is kept; anything below three is reported as 0 so
            // callers can test for greater than zero.
            lvRunLength = lvRunLength <= multiRunLength ? multiRunLength : lvRunLength;
	        return lvRunLength < 3 ? 0 : lvRunLength;
        }
        /// <summary>
        /// Проверка сопоставляемости элемента с ячейками в строку
        /// </summary>
        protected int CheckRow(Gem _Selected, int _I, int _J)
        {
	        // Row version of CheckColumn: the walk goes toward lower column indices first, then
	        // the count runs toward higher ones, and the origin cell of _Selected ends both.
	        int nextLeft = _J;								//до какого столбца проходили
            Gem runKind = _Selected;		                    //получаем информацию о типе и состоянии камня
            int lvStep;
            Gem TestGem;
            for (lvStep = 1;  _J - lvStep >= 0; lvStep++)
            {
                TestGem = m_Field[_I, _J - lvStep].CellGem;
                if (TestGem.j == _Selected.j && TestGem.i == _Selected.i)
                {
                    break;
                }
                if (TestGem == runKind && !TestGem.InLatency() && !TestGem.IsMove)
                {
                    nextLeft = _J - lvStep;
                    if(runKind.IsMultiReact())
                    { runKind = TestGem; }
                }
                else
                {
                    break;
                }
                
            }
	        int lvRunLength = 1;							    //доходим до следующих полей 
            int runEnd = nextLeft;

            // The target column is counted whatever gem it holds, as long as that gem is not
            // moving or in latency.
            for (int i = 1; nextLeft + i < m_Collums; i++)
	        {
                TestGem = m_Field[_I, nextLeft + i].CellGem;
                if (TestGem.j == _Selected.j && TestGem.i == _Selected.i)
                {
                    break;
                }
                if (TestGem == runKind || nextLeft + i == _J)
		        {
                    if (!TestGem.InLatency() && !TestGem.IsMove)
                    {
                        ++lvRunLength;
                        runEnd = nextLeft + i;
                        if (nextLeft + i == _J)                                        //если мы дошли до элемента-источника, то защищаемся от него.
                        {
                            continue;
                        }
                            if (runKind.IsMultiReact())
                            { runKind = TestGem; }
                        continue;
                    }
		        } 
		        break;

	        }

            //Проверка на многогранник
            int multiRunLength = 1;
            // Second count for a multi-react _Selected, starting at the target cell and moving
            // toward higher columns.
            if (_Selected.IsMultiReact() && runEnd <= _J)
            {
                nextLeft = _J; runKind = _Selected;
                for (int i = 1; nextLeft + i < m_Collums; i++)
                {
                    Gem g = m_Field[_I, nextLeft + i].CellGem;
                    if (g.j == _Selected.j && g.i == _Selected.i)
                    {
                        break;
                    }
                    if (g == runKind || nextLeft + i == _J)
                    {
                        if (!g.InLatency() && !g.IsMove)
                        {
                            ++multiRunLength;
                            if (runKind.IsMultiReact())     //меняем тип совпадения на тот, котоырй получилось
                            { runKind = g; }
                            continue;
                        }
                    }
                    break;
                }
            }
            lvRunLength = lvRunLength <= multiRunLength ? multiRunLength : lvRunLength;
	        return lvRunLength < 3 ? 0 : lvRunLength;
        }

        /// <summary>
        /// Проверка совпадения с смежной ячейкой
        /// </summary>
        protected void CheckPossible(int _I, int _J, int _OffsetI, int _OffsetJ)
        {
            // Tests one swap direction for the gem at (_I, _J); both gems must be movable and
            // their cells unlocked.
            Gem selected = m_Field[_I, _J].CellGem;                                                 //получаем камень
            if (!selected.Moveable() || selected.Cell.IsLocked())                                   //если он двигаемый
	        {
                return;
	        }
	        Gem cand;
	        if (_I + _OffsetI >= 0 && _J + _OffsetJ >= 0 && _I + _OffsetI < m_Rows && _J + _OffsetJ < m_Collums) //проверка границ поля m_Rows и m_Collums (количество строк и столбцов)
	        {
		        cand = m_Field[_I + _OffsetI, _J + _OffsetJ].CellGem;                               //получаем соседний элемент
		        if (!cand.Moveable() || cand.Cell.IsLocked())                                       //если он двигаемый
		        {
			        return;
		        }
	        } 
	        else 
	        {
		        return;
	        }

            PossibleMove lvPm;
            MachResult res = CanMach(selected, _I + _OffsetI, _J + _OffsetJ);                        //может ли совпасть наш камень с элементом на поле
            if (res.InColumn > 0 || res.InRow > 0)                                              //если может
            {
                lvPm.m_Count = res;
                // Adds 1 for each axis on which the moved gem forms a run; the check on the other
                // gem moving into (_I, _J) can add up to 2 more.
                lvPm.m_Coeff = (res.InColumn > 0? 1:0) + (res.InRow > 0? 1:0);
                lvPm.m_Gem = selected;
                lvPm.m_ToI = _I + _OffsetI;                                                     //элемнт сдвигаем 
                lvPm.m_ToJ = _J + _OffsetJ;                                                     //для того чтобы совпасть с элементом на позиции
                // Only this call reuses res; the swap is recorded only when the moved gem itself
                // matches, and the reverse case is found when the other cell is scanned.
                res = CanMach(cand, _I, _J);                                                    //может ли совпасть элемент на поел со нашим             
                if (res.InColumn > 0 || res.InRow > 0)
                {
                    lvPm.m_Coeff += (res.InColumn > 0? 1:0) + (res.InRow > 0? 1:0);
                }
                m_PossibleMoves.Add(lvPm);
            } 
        }

        protected void GetPossibleMoves()
        {
            // Tries all four directions from every cell, so each adjacent pair is checked from
            // both of its ends.
            m_PossibleMoves.Clear();
            for (int i = 0; i < m_Rows; i++)
            {
                for (int j = 0; j < m_Collums; j++)
                {
                    CheckPossible(i, j, 1, 0);
                    CheckPossible(i, j, 0, 1);
                    CheckPossible(i, j, -1, 0);
                    CheckPossible(i, j,  0, -1);
                }
            }
            // With no legal swap the grid is reset while keeping special gems and locked covers;
            // the list stays empty until the next still frame rebuilds it.
            if (m_PossibleMoves.Count == 0)
            {
                ResetField(true, true);
            }
        }

        protected void DestroyStatic(int _I, int _J)
        {
            // Find posible boundary
            int iLeft = Mathf.Max(Mathf.Min(_I - 1, m_Rows - 1), 0);
            // The bounds are clamped to the grid, so at an edge the range shrinks to the cell and
            // its single inner neighbour.
            int jLeft = Mathf.Max(Mathf.Min(_J - 1, m_Collums - 1), 0);
            int iRight = Mathf.Max(Mathf.Min(_I + 1, m_Rows - 1), 0);
            int jRight = Mathf.Max(Mathf.Min(_J + 1, m_Collums - 1), 0);

            // The three steps visit the cell and its four orthogonal neighbours. At (0,4) on a 9x9
            // grid, lvI runs 0,1,1 and lvJ runs 3,4,5; the repeated cell does no harm, because
            // DestroyRange ignores gems that are already flagged.
            for (int i = 0; i <= 2; i++)
            {
                //Find posible position
                int lvI = iLeft + i, lvJ = jLeft + i;
                lvI = Mathf.Min(iRight, lvI);
                lvJ = Mathf.Min(jRight, lvJ);


                DestroyRange(lvI, _J);
                DestroyRange(_I, lvJ);
            }
        }

        private void DestroyRange(int i, int j)
        {
            Gem gem = m_Field[i, j].CellGem;
            // Only gems with IsRangeDestroy react to a neighbouring match, and each one is queued
            // at most once as its own group.
            if (gem.IsRangeDestroy && !gem.NeedToDestroy)
            {
                gem.NeedToDestroy = true;
                DestroyedGems lvGems = new DestroyedGems();
                lvGems.Add(gem);
                m_DestroyList.Add(lvGems);

                // With a LockCount of at most one, the unbroken run of IsEmpty gems below it,
                // toward higher row indices, is queued as well, stopping at the first gem that is
                // not empty.
                if (gem.LockCount <= 1)
                {
                    for (int a = i + 1; a < m_Rows; a++)
                    {
                        if (m_Field[a, j].CellGem.IsEmpty)
                        {
                            m_Field[a, j].CellGem.NeedToDestroy = true;
                            lvGems = new DestroyedGems();
                            lvGems.Add(m_Field[a, j].CellGem);
                            m_DestroyList.Add(lvGems);
                        }
                        else
                        {
                            break;
                        }
                    }
                }

            }
        }

        protected Gem Selected
        {
            get
            {
                return m_Selected;
            }
            set
            {
                // Needs m_SelectEffect, which Init assigns. The effect is moved under the chosen
                // gem; clearing the selection only stops the particles.
                ParticleSystem lvPS = m_SelectEffect.GetComponent<ParticleSystem>();
                m_Selected = value;
                if (m_Selected != null)
                {
                    m_SelectEffect.renderer.enabled = true;
                    m_SelectEffect.parent = m_Selected.transform;
                    m_SelectEffect.transform.localPosition = new Vector3(0, 20f, 0);
                    // Simulate(0, true) rewinds a stopped system so that Play starts from the
                    // beginning.
                    if (lvPS != null && lvPS.isStopped)
                    {
                        lvPS.Simulate(0, true);
                        lvPS.Play(true);
                    }
                }
                else
                {
                    if (lvPS != null)
                    {
                        lvPS.Stop(false);
                    }
                }
            }
        }

        public virtual void Init(Field _Field)
        {
            // The factories are filled before any cell is built, because InstanceCell and InitCell
            // draw from them.
            m_GemsFall = new AudioPool(_Field.GemFall);
            m_FieldObj = _Field;                //устанавливаем поле
            m_GameOver = false;                 //Игра не окончена
	        m_Rows = _Field.m_Rows;             //устанавливаем значения строк, столбцов и размера шага 
	        m_Collums = _Field.m_Collums;
	        m_StepSize = _Field.m_Size;
            m_AI_Enable = _Field.m_AI_Enable;       //включить бота
            m_SelectEffect = _Field.m_Select;   //отображение выделения для выбранной ячейки
            m_Handler = _Field.Handler;         //обработчик действий
            m_SelectEffect.renderer.enabled = false; //изначально скрываем эффект выделения
            m_SelectEffect.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f); //Задаем маштаб выделения

            // Gives the handler this battle before any grid work, since the handler's CellSelect,
            // Action and CollectGems are called back during play.
            m_Handler.SetField(this);
            m_TimeOut.Set(m_FieldObj.m_ArrowTimeOut);

            ParticleSystem lvPS = m_SelectEffect.GetComponent<ParticleSystem>();
            if (lvPS != null)
            {
                lvPS.Stop(false);
            }
   
            m_CoverFabric.Add(_Field.m_Covers);
            m_BaseFabric.Add(_Field.m_Bases);
            m_GemFabric.Add(_Field.m_Gems);
	
	        //Генерируем поле
	        m_Field = new Cell[m_Rows, m_Collums]; 

            // Centres the grid on the Field object. Rows go down and columns go left as indices
            // grow, so with 9 columns and a step of 1.1, column 0 sits 4.4 to the right of centre
            // and column 8 sits 4.4 to the left.
            m_StartFrom = _Field.transform.position;
            m_StartFrom.x -= m_StepSize * (m_Collums - 1) / -2;
            m_StartFrom.y += m_StepSize * (m_Rows - 1) / 2; 

	        for (int i = 0; i < m_Rows; i++) //Цикл по строкам
	        {
		         for (int j = 0; j < m_Collums; j++)
                 {
                     m_Field[i, j] = new Cell();
                     InstanceCell(m_Field[i, j]);
                     InitCell(m_StartFrom, i, j, m_Field[i, j], false);
                 }
             }
            
            // Bases are parented under StaticBanch in InitCell, so they can only be combined for
            // static batching after the loop.
            StaticBatchingUtility.Combine(m_FieldObj.StaticBanch.gameObject);
            // Covers are locked before MakeStable, and CheckCovers picks only cells whose gem is
            // not special.
            CheckCovers();
	        MakeStable();
        }

        public void CheckCovers()
        {
            Cell lvCell;
            int i, j;

            for (i = 0; i < m_Rows; i++)
            {
                for (j = 0; j < m_Collums; j++)
                {
                    lvCell = m_Field[i, j];
                    // A cover can be locked more than once over, so Unlock is repeated until it
                    // reports unlocked.
                    while (lvCell.CellCover.IsLocked())
                    {
                        lvCell.CellCover.Unlock();
                    }
                }
            }

            List<Cover> covers = m_CoverFabric.GetObjectList();
            // Index 0 of the cover list is the plain cover that InitCell gives every cell, so the
            // random pick runs from 1 to Count - 1.
            for (int a = 0; a < BlockCount; a++)
            {
                Cell lvCover = m_Field[Random.Range(0, m_Rows), Random.Range(0, m_Collums)];
                while (lvCover.CellCover.IsLocked() || lvCover.CellGem.IsSpecial)
                {
                    lvCover = m_Field[Random.Range(0, m_Rows), Random.Range(0, m_Collums)];
                }
                lvCover.CellCover.Asset(covers[Random.Range(1, covers.Count)]);
            }
        }

        private void MakeStable ()
        {
            // With m_Init false, gems still falling into place count in matches, so the whole grid
            // is settled before it becomes visible play.
            m_Init = false;
	        MachThree();
	        while (m_DestroyList.Count != 0) 
            {
                foreach (DestroyedGems m in m_DestroyList)
                {
                    foreach (Gem g in m.m_Gems)
                    {
                        // Special gems keep their kind; every other gem in a found run is
                        // re-rolled, and the loop repeats until MachThree queues nothing.
                        if (!g.IsSpecial)
                        {
                            g.Asset(m_GemFabric.GetRandom());
                        }
                    }
                }
		        m_DestroyList.Clear();
		        MachThree();
	        }
	        // Restores the normal rule that moving gems do not join runs.
	        m_Init = true;
        }

        private void InstanceCell(Cell _Cell)
        {
            // New cells start with the plain cover at index 0 and a random base and gem; InitCell
            // assigns them again straight after.
            _Cell.CellCover = ((GameObject)GameObject.Instantiate(m_CoverFabric.GetObjectList()[0].gameObject)).GetComponent<Cover>();
            _Cell.CellBase = ((GameObject)GameObject.Instantiate(m_BaseFabric.GetRandom().gameObject)).GetComponent<Base>();
            _Cell.CellGem = ((GameObject)GameObject.Instantiate(m_GemFabric.GetRandom().gameObject)).GetComponent<Gem>();
            _Cell.CellGem.Field = this;
            _Cell.SetSize(m_StepSize);
        }

        private void InitCell(Vector3 _StartPosition, int _I, int _J, Cell _Cell, bool _KeepSpecials)
        {
            // With _KeepSpecials true, special gems, locked covers and locked bases stay as they
            // are; otherwise all three are reassigned.
            if (!_Cell.CellGem.IsSpecial || !_KeepSpecials)
            {
                _Cell.CellGem.Asset(m_GemFabric.GetRandom());
            }
            if (!_Cell.CellCover.IsLocked() || !_KeepSpecials)
            {
                _Cell.CellCover.Asset(m_CoverFabric.GetObjectList()[0]);
            }
            if (!_Cell.CellBase.IsLocked() || !_KeepSpecials)
            {
                _Cell.CellBase.Asset(m_BaseFabric.GetRandom());
            }

            Vector3 lvPos = _StartPosition;

            lvPos.x -= m_StepSize * _J;
            lvPos.y -= m_StepSize * _I;

            Vector3 lvFromPos = lvPos;
            // Gems start above their cell and drop in. Row 0 starts 35 units higher and row 8
            // starts 11 units higher, so the rows fall different distances.
            lvFromPos.y += (35 - _I * 3);

            lvPos.z = -2;        //двигаем их перед фоном

            _Cell.CellCover.transform.position = lvPos;          //устанавливаем их в позиции
            _Cell.CellCover.Cell = _Cell;
            // The cover is parented to the gem so that it falls with it; ReinitCovers moves it
            // under the field once the board has settled, which makes the earlier z of -2
            // irrelevant.
            _Cell.CellCover.transform.parent = _Cell.CellGem.transform;
            _Cell.CellCover.transform.localPosition = new Vector3(0, 4, 0);

            lvPos.z = -4;
            _Cell.CellBase.transform.parent = m_FieldObj.StaticBanch;
            _Cell.CellBase.transform.position = lvPos;                              //устанавливаем поля
            lvPos.z = -3;

            _Cell.CellGem.transform.parent = m_FieldObj.transform;
            _Cell.CellGem.transform.position = lvFromPos;
            _Cell.CellGem.MoveTo(lvPos);
            _Cell.CellGem.Droping = true;
            _Cell.CellGem.i = _I;
            _Cell.CellGem.j = _J;                   //задаем им позиции
            _Cell.CellGem.Cell = _Cell;
        }

        private void ReinitCovers()
        {
            // Runs once after each build or reset, on the first still frame, so covers stop
            // following their gems and stay with the grid.
            if (!m_CoversInit)
            {
                for (int i = 0; i < m_Rows; i++)
                {
                    for (int j = 0; j < m_Collums; j++)
                    {
                        m_Field[i, j].CellCover.transform.parent = m_FieldObj.transform;
                    }
                }
            }
            else return;
            m_CoversInit = true;
        }

        public void ShowArrow()
        {
            // Picks a new hint at once and starts the grow phase; does nothing while player
            // actions are disabled.
            if (m_DisableActions) return;
            InitArrow();
            m_ShowArrow = 1;
            m_NeedShowArrow = true;
        }

        public void HideArrow()
        {
            // Shrinks the arrow; with m_NeedShowArrow false, UpdateArrow leaves it hidden at scale
            // zero.
            m_ShowArrow = -1;
            m_NeedShowArrow = false;
        }

        public void RefreshArrow()
        {
            // Shrinks the arrow but keeps m_NeedShowArrow, so UpdateArrow picks a new hint when
            // the scale reaches zero and grows it again.
            m_ShowArrow = -1;
        }

        public void InitArrow()
        {
            Vector3 rotator = new Vector3(0, 0, 1);
            // Expects m_PossibleMoves to be non-empty; a random legal swap is chosen as the hint.
            int rnd = Random.Range(0, m_PossibleMoves.Count);
            int gi = m_PossibleMoves[rnd].m_ToI, gj = m_PossibleMoves[rnd].m_ToJ;
            Vector3 lvHorizLast = m_Field[gi, gj].CellGem.transform.position, lvVertLast = m_PossibleMoves[rnd].m_Gem.transform.position, lvtemp;

            // A rotation left over from a vertical hint is undone first, so each hint starts from
            // the unrotated arrow.
            if (m_NeedRotateArrow) 
                m_FieldObj.Arrow.RotateAround(rotator, -Mathf.PI / 2);
            m_NeedRotateArrow = false;

            // For a horizontal swap the two positions are ordered by x so that the difference is
            // positive; the arrow sits halfway between them on x.
            if (lvVertLast.x < lvHorizLast.x)
            {
                lvtemp = lvVertLast;
                lvVertLast = lvHorizLast;
                lvHorizLast = lvtemp;
            }
            else 
                if (lvVertLast.x == lvHorizLast.x)
                {
                    // A vertical swap rotates the arrow a quarter turn and orders the points by y;
                    // the arrow then sits halfway between them on y.
                    m_NeedRotateArrow = true;
                    if (lvVertLast.y < lvHorizLast.y)
                    {
                        Vector3 l = lvVertLast;
                        lvVertLast = lvHorizLast;
                        lvHorizLast = l;
                    }
                }
            // z is set to 9 before lvHorizLast is added, so the arrow sits 9 units in front of or
            // behind the gems in depth.
            m_ArrowPos = lvVertLast - lvHorizLast;
            m_ArrowPos.z = 9f;
            if (m_NeedRotateArrow)
            {
                m_ArrowPos = new Vector3(m_ArrowPos.x, m_ArrowPos.y / 2, m_ArrowPos.z) + lvHorizLast;
                m_FieldObj.Arrow.RotateAround(rotator, Mathf.PI / 2);
            }
            else
            {
                m_ArrowPos = new Vector3(m_ArrowPos.x / 2, m_ArrowPos.y, m_ArrowPos.z) + lvHorizLast;
            }
        }

        public void UpdateArrow()
        {
            // Doubled time step: a grow from scale 0 to 1 or a shrink back takes about half a
            // second.
            float deltaTime =Time.deltaTime * 2;
            m_FieldObj.Arrow.position = m_ArrowPos;

            // Grow phase, which hands over to the pulse with m_SinTime at zero, so the pulse
            // starts at full size.
            if (m_ShowArrow > 0)
            {
                Vector3 scale = m_FieldObj.Arrow.localScale;
                if (scale.x < 1)
                {
                    m_FieldObj.Arrow.localScale += new Vector3(deltaTime, deltaTime, 0);
                }
                else
                {
                    m_FieldObj.Arrow.localScale = new Vector3(1, 1, 1);
                    m_ShowArrow = 0;
                    m_SinTime = 0.0f;
                }
            }
            else if (m_ShowArrow < 0)
            {
                // Shrink phase, which ends either hidden or, when a hint is still wanted, by
                // starting a new hint.
                if (m_FieldObj.Arrow.localScale.x > 0)
                {
                    m_FieldObj.Arrow.localScale -= new Vector3(deltaTime, deltaTime, 0);
                }
                else
                {
                    m_FieldObj.Arrow.localScale = new Vector3(0, 0, 0);
                    if (m_NeedShowArrow)
                    {
                        InitArrow();
                        m_ShowArrow = 1;
                    } 
                    else
                    {
                        m_ShowArrow = 0;
                    }
                }
            }
            else
            {
                if (m_NeedShowArrow)
                {
                    // Pulse between 0.5 and 1.0 in scale; m_SinTime grows by 6 per second, so one
                    // cycle takes about 1.05 seconds.
                    float scaleNew = Mathf.Cos(m_SinTime) / 4 + 0.75f;
                    m_FieldObj.Arrow.localScale = new Vector3(scaleNew, scaleNew, 0);
                    m_SinTime += deltaTime * 3f;
                }
            }
        }

        public void NeedCreate(Gem _Gem)
        {
            // Null is ignored; queued gems are placed by the next ResetGems, one at a time.
            if (_Gem != null)
            {
                m_NeedToCreate.Push(_Gem);
            }
        }

        /// <summary>
        /// Обновление состояния поля - проверка сопоставлений, перезапись заполнения, но ход игрока и искуственный интелект
        /// </summary>
        public virtual void Update()
        {
            // Runs every frame. The fall timer ticks first, so PlayGemFall stays throttled even
            // after the game has ended.
            m_FallTimer.Update();
            if (m_GameOver)
	        {
                return;
	        }
            // While gems move, the hint timeout keeps being reset, so a hint is never offered
            // during a cascade.
            UpdateInMove();
            if (!InMove())
            {
                ReinitCovers();
            }
            else
            {
                m_TimeOut.Set(m_FieldObj.m_ArrowTimeOut);
            }

	        // The scan, delay and arrow steps run every frame; ClearField below only removes gems
	        // once their latency has passed.
	        MachThree();	//проверка на сопоставление

	        SetLatency();											//поиск объекта который блокирует

	        UpdateArrow();

            // An empty list means the cascade is over: the turn can pass and the hint timer runs.
            if (m_DestroyList.Count == 0)		//если список сопоставленных элеметов 0 
	        {
                m_TimeOut.Update();
		        m_Compute = true;								    //закончили вычисления
		        if (m_ChangePlayer)
		        {
			        m_PlayerTurn = !m_PlayerTurn;	                //меняем игрока
			        m_ChangePlayer = false;                         //сбрасываем условие
		        }

                if (!InMove())
                {
                    // Only when nothing moves: the break sound sequence restarts, the handler ends
                    // its combo, and swaps are listed again, which can reset the grid.
                    m_BreaksCount = 0;
                    m_Handler.BreakeCombo();

                    GetPossibleMoves();                             //получаем список возможных результатов
                }
	        } 
	        else 
	        {
                m_TimeOut.Set(m_FieldObj.m_ArrowTimeOut);
                HideArrow();

		        ClearField();				//очищаем элемент который будет сопоставлен
                // ClearField starts gems falling, so the movement flag is refreshed at once for
                // the checks below.
                UpdateInMove();
	        }
            // While actions are disabled, m_CanBreak is set once the board comes to rest;
            // ResetField clears it again.
            if (m_DisableActions && !InMove())
            {
                m_CanBreak = true;
            }
            // Without the bot, every pending turn change is dropped and the player always moves.
            if (!m_AI_Enable)
            {
                m_ChangePlayer = false;
                m_PlayerTurn = true;
            }
            // After the hint timeout, swaps are listed again and the arrow is shown, or moved to a
            // new hint when one is already shown.
            if (m_TimeOut.IsOut())
            {
                GetPossibleMoves();
                if (m_NeedShowArrow)
                {
                    RefreshArrow();
                }
                else
                {
                    ShowArrow();
                }
                m_TimeOut.Set(m_FieldObj.m_ArrowTimeOut);
            }
            if (m_PlayerTurn && !m_ChangePlayer)
	        {
                // PlayerAction runs every frame while the button is held; m_MouseButtonDown tells
                // it whether this is the first frame of the press.
                if (!Input.GetMouseButton(0) )
                {
                    m_MouseButtonDown = false;
                }
                else
                {
                    PlayerAction();		//действия игрока
                    m_InMove = true;
                    m_MouseButtonDown = true;
                }
                
	        } 
	        else if (!m_ChangePlayer) 
	        {
                // The bot acts at most once every 0.3 seconds, and only on a still board, whose
                // possible moves were found this frame.
                if (m_WaitTime <= 0f && !InMove())
                {
                    AiUpdate(); 	//действия искуственного интеллекта
                    m_WaitTime = 0.3f;
                }
                else
                {
                    m_WaitTime -= Time.deltaTime;
                }
	        }
        }

        public bool IsGameOver()
        {
            return m_GameOver;
        }

        public virtual bool RandomeLock()
        {
            return true;
        }

        public virtual bool RandomeCover()
        {
            return true;
        }

        /// <summary>
        /// Проигрывание звука разрушения
        /// </summary>
        public void PlayBreak()
        {
            // Each break in one cascade plays the next sound in BreakeSounds. With three sounds,
            // the fourth break clones the last one with its pitch raised by 0.05 and appends it,
            // so the list grows as long as needed.
            int cnt = m_FieldObj.BreakeSounds.Count;
            if (m_BreaksCount >= cnt)
            {
                AudioSource newPref = m_FieldObj.BreakeSounds[cnt - 1];
                AudioSource newSound = (AudioSource)AudioSource.Instantiate(newPref);
                AudioControl.AddSound(newSound);
                newSound.transform.parent = newPref.transform.parent;
                newSound.transform.localPosition = newPref.transform.localPosition;
                newSound.pitch += 0.05f;
                m_FieldObj.BreakeSounds.Add(newSound);
            }
            m_FieldObj.BreakeSounds[m_BreaksCount].Play();
        }

        /// <summary>
        /// Перезагрузка поля
        /// </summary>
        public void ResetField(bool _ShowFX, bool _KeepCovers)
	    {
            // On the fourth reset in a row without a player swap, covers are not kept and the
            // counter starts again from zero.
            m_ResetCount++;
            if (m_ResetCount > 3)  //если 3 раза подряд мешаем с заменой покрытий, видимо замени sиз них тоже надо
            {
                _KeepCovers = false;
                m_ResetCount = 0;
            }
            // Queued gems are dropped, and the flags for game over, cover parenting, disabled
            // actions and m_CanBreak are reset.
            m_NeedToCreate.Clear();
	        m_Compute = false;		                    //Сбрасываем состояние вычисления
	        m_GameOver = false;		                    //Игра не окончена
	        m_CoversInit = false;                       //Ячейки ещё не перемещены в родительский объект
            m_DisableActions = false;                   //Включаем мозготраха 
            m_CanBreak = false;                         //Останавливать ли разделение камней

	        for (int i = 0; i < m_Rows; i++)                                //генерируем поле заново
	        {
		        for (int j = 0; j < m_Collums; j++)
		        {
                    if (_ShowFX)
                    {
                        m_Field[i, j].CellGem.PlayFX();
                    }
                    // Each gem is set to drop in from above again; with _KeepCovers false, covers
                    // fall back to the plain one and CheckCovers locks new ones.
                    InitCell(m_StartFrom, i, j, m_Field[i, j], _KeepCovers);
                    m_Field[i, j].CellGem.Droping = true;
		        }
	        }
            StaticBatchingUtility.Combine(m_FieldObj.StaticBanch.gameObject);

            if (!_KeepCovers)
            {
                CheckCovers();
            }
	        MakeStable();
	    }

        /// <summary>
        /// Действия игрока
        /// </summary>
        protected void PlayerAction()
        {
            // Raycasts from the mouse into the scene; a hit on a gem or on its cover selects that
            // cell's gem.
            RaycastHit lvHit = new RaycastHit();                                        //ударока   
	        Ray lvRay = Camera.main.ScreenPointToRay (Input.mousePosition);             //преобразуем экран в 2D проекцию

            if (Physics.Raycast(lvRay, out lvHit))                                      //если попали в точку - 
	        {
		        if (lvHit.transform == null)                                            //если в точку 
		        {
                    if(!m_MouseButtonDown)                                              //если среди ячеек
                        Selected = null;                                                //отменяем выделение
		        } 
		        else 
		        {
                    // Covers are parented to gems while falling and to the field after
                    // ReinitCovers, so a hit on a cover is resolved through its Cell.
                    Gem hitGem = lvHit.transform.GetComponent<Gem>() ?? 
                        (lvHit.transform.GetComponent<Cover>() != null ? lvHit.transform.GetComponent<Cover>().Cell.CellGem : null); //получаем элемент на который ударил луч

                    if (hitGem == null || hitGem.IsMove || hitGem.InLatency())
		            {
			            return;
		            }
                    // The handler can take the click for itself, for example for a cell-targeted
                    // action, and the selection is then cleared.
                    if (m_Handler.CellSelect(hitGem.Cell))
                    {
                        Selected = null;
                        return;
                    }
                    if (m_DisableActions)
                    {
                        return;
                    }
                    if (hitGem.Cell.CellCover.IsLocked())
                    {
                        return;
                    }

                    if (Selected == null)   //если выделение не накладывали
                    {
                        // A gem is selected only on the first frame of a press, so holding the
                        // button does not keep selecting gems.
                        if (!m_MouseButtonDown)
                        {
                            Selected = hitGem;//выделяем
                        }
                    }
                    else     //если выделение до этого наложили
                    {
                        // Pressing the selected gem again clears the selection; while dragging
                        // over it nothing happens.
                        if (Selected.Cell == hitGem.Cell && !m_MouseButtonDown)
                        {
		                    Selected = null;
                            return;
		                }
                        // A neighbour shares a row or column and differs by one on the other
                        // index. With Selected at (4,4), (4,5) is a neighbour; (5,5) and (4,6)
                        // only move the selection. Because this branch ignores m_MouseButtonDown,
                        // dragging from one gem onto a neighbour also swaps them.
                        if (Selected.i == hitGem.i || Selected.j == hitGem.j)       //если смежный камень
                        {
                            if (Mathf.Abs(Selected.i - hitGem.i) == 1 || Mathf.Abs(Selected.j - hitGem.j) == 1)
				            {  

                                if (!hitGem.Moveable() || (Selected != null && (!Selected.Moveable() || Selected.InLatency()))) //если нельзя двигать камень
                                {
                                    return;
                                }

                                // A swap is valid when either gem forms a run in its new cell.
                                MachResult canSel = CanMach(Selected, hitGem.i, hitGem.j);
                                MachResult canHit = CanMach(hitGem, Selected.i, Selected.j);
                                bool noMatch = !(canSel.Max() > 0|| canHit.Max() > 0);         //совпадает ли

                                if (noMatch)       //если не с кем не совпали 
                                {
                                    Selected.FalseMoveTo(hitGem.transform.position);      //просимулируем движение и правильное возвращение назад
                                    hitGem.FalseMoveTo(Selected.transform.position);      //возвращаем так же на место
                                    m_FieldObj.WrongSound.Play();
                                    Selected = null;                                        //снимаем выделение
                                }
                                else // если совпали
                                {
                                    if (!Change(Selected, hitGem.i, hitGem.j))          //пробуем совпасть, если нельзя, то возвращаем к истоку
                                    {
                                        return;
                                    }

                                    m_ResetCount = 0;
                                    m_TimeOut.Set(m_FieldObj.m_ArrowTimeOut);
                                    HideArrow();

                                    m_FieldObj.ChangeSound.Play();
                                    m_Handler.Action(Selected);
                                    // The turn passes unless either gem forms a run longer than
                                    // three; for example, canSel.Max() of 4 keeps the turn.
                                    m_ChangePlayer = !(canSel.Max() > 3 || canHit.Max() > 3);      //если наше совпадение 4 и выше меняем игрока
                                    Selected = null;                                        //снимаем выделение
                                }
                            }
                            else  //иначе выделяем новый камень
                            {
                                Selected = hitGem;
                            }
                        }
                        else  //иначе выделяем новый камень
                        {
                            Selected = hitGem;
                        }
                    }
		        }
	        }
        }

        public void DisableAction(bool _Val)
        {
            m_DisableActions = _Val;
        }

        public bool CanBreak()
        {
            return m_CanBreak;
        }

        protected bool Change(Gem _Selected, int _I, int _J)
	    {
		    Gem lvCand = m_Field[_I, _J].CellGem;		//получаем смежный камень
            // Refuses when either gem is unmovable or still moving. Otherwise it starts both move
            // animations, then swaps the grid slots, indices and Cell links, so the match scan
            // sees the new layout at once.
            if (!lvCand.Moveable() || !_Selected.Moveable() || lvCand.IsMove || _Selected.IsMove)  //нельзя двигать хоть один из них
            {
                return false;
            }
		    lvCand.MoveTo(_Selected.transform.position.x, _Selected.transform.position.y);		//заменяем их позиции
		    _Selected.MoveTo(lvCand.transform.position.x, lvCand.transform.position.y);

            // The target's indices are saved before they are overwritten, so that they can be
            // given to _Selected.
            int tmpI = lvCand.i, tmpJ = lvCand.j;
            m_Field[_Selected.i, _Selected.j].CellGem = lvCand;
            m_Field[lvCand.i, lvCand.j].CellGem = _Selected;                    //перестановка местами
            lvCand.i = _Selected.i; lvCand.j = _Selected.j;
            _Selected.i = tmpI; _Selected.j = tmpJ;
            _Selected.Cell = m_Field[_Selected.i, _Selected.j];                 //перестановка местами
            lvCand.Cell = m_Field[lvCand.i, lvCand.j];

            return true;
	    }

        protected void SetLatency ()
	    {
            // Every queued gem that accepts a delay gets 0.1 seconds; one break sound plays per
            // frame in which any delay started.
            bool play = false;
            foreach (DestroyedGems dg in m_DestroyList)
            {
                foreach (Gem gem in dg.m_Gems)   //устанавливаем задержку
                {
                    if (gem.CanSetLatency())
                    {
                        play = true;
                        gem.SetLatency(0.1f);
                    }
                }
            }
            if (play)
            {
                PlayBreak();
                m_BreaksCount++;
            }
        }

        protected void ClearField()
        {
            // Nothing is removed while any queued gem is still in latency, so a whole batch is
            // collected and dropped together.
            if (InLatancy())
            {
                return;
            }
            CollectGems();

            // UnlockGems runs before the removal loop, since gems in locked cells are spared by
            // clearing their NeedToDestroy flag.
            UnlockGems();

            List<Gem> lv_FreeGems = new List<Gem>();            //Массив свободных камней

            foreach (DestroyedGems q in m_DestroyList)
            {
                foreach (Gem gem in q.m_Gems)
                {
                    // Gems past their latency get their state reset, including those that are
                    // spared or were already handled.
                    if (gem.AfterLatency())                                                 //если задержка не закончилась то оставляем в очереди,в противном случае разрушаем камень
                    {
                        gem.ResetState();
                    }
                    if (gem.Cheked || !gem.NeedToDestroy)
                        continue;
                    else
                    {
                        DestroyGem(ref lv_FreeGems, gem);
                    }

                }
            }
            ResetGems (ref lv_FreeGems);
            m_DestroyList.Clear();
        }

        private void DestroyGem(ref List<Gem> _FreeGemsPool, Gem _Gem)
        {
            // Collapses one column above a destroyed gem. cnt counts vacated cells below the
            // current row. With gems destroyed at rows 3 and 4, the call for row 4 empties both,
            // then moves rows 2, 1 and 0 down to 4, 3 and 2.
            _FreeGemsPool.Add(_Gem);
            float destroyHeihgt = 0.0f;                                         //Высота разрушения
            int i = _Gem.i, j = _Gem.j, cnt = 0;                                //i - Индекс строки, j - индекс столбца
            // Rows are walked upward from the destroyed gem toward row 0, the top.
            for (int z = i; z >= 0; z--)                                        //цикл по вшол строкам начиная с нижней у элемента 
            {
                Gem top = m_Field[z, j].CellGem;                                //получаем элемент сверху
                if (top == null)                                                //Если его нет
                {
                    continue;
                }
                if (top.NeedToDestroy)                                          //если он уничтватся
                {
                    // Flagged gems higher in the column are removed here and marked Cheked, so
                    // ClearField does not process them again.
                    if (!top.Cheked)                                            //если его уже проверяли 
                    {
                        cnt++;                                                  //то увеличиваем высоту разрушения
                        destroyHeihgt += m_StepSize;                            //и складываем размер шага ячейки
                        top.Cheked = true;                                      //говорим, что проверили его
                        _FreeGemsPool.Add(top);                                 //добавлям в список свободных камней
                        top.Cell.CellGem = null;                                //обнуляем указатель на него
                    }
                }
                else
                {
                    if (cnt > 0)                                                //если у нас свболодное место нужно заполнить
                    {
                        // A static gem that is not transparent holds up everything above it, so
                        // the gap count starts again.
                        if (top.IsStatic && !top.IsTransparent)
                        {
                            destroyHeihgt = 0.0f;
                            cnt = 0;
                            continue;
                        }

                        else if (top.IsTransparent && top.IsStatic || top.Cell.CellCover.IsLocked())
                        {
                            // Transparent static gems and gems under a locked cover stay in place,
                            // and gems above fall past them.
                            cnt++;
                            destroyHeihgt += m_StepSize;
                            continue;
                        }
                        // Steps the landing row back up while it holds a transparent or
                        // cover-locked gem, so a falling gem stops above it.
                        while (m_Field[z + cnt, j].CellGem != null && (m_Field[z + cnt, j].CellGem.IsTransparent || m_Field[z + cnt, j].CellGem.Cell.CellCover.IsLocked()))
                        {
                            cnt--;
                            destroyHeihgt -= m_StepSize;
                        }
                        m_Field[z, j].CellGem = null;           //обнуляем указатель на верхний элемент
                        top.i += cnt;                           //устанавливаем свзязи с элементом снизу
                        m_Field[top.i, j].CellGem = top;
                        top.Cell = m_Field[top.i, j];
                        top.MoveTo(top.Cell.CellBase.transform.position.x, top.Cell.CellBase.transform.position.y);                            //помещаем на его место камень сверху
                        top.Droping = true;
                    }
                }
            }
        }

        private void ResetGems(ref List<Gem> _FreeGems)
        {
            // Fills every empty cell, scanning rows from the top, with gems from the free pool
            // that are still flagged for destruction.
            int freeElementIndex = 0, lastQueuedColumn = -1;
            for (int i = 0; i < m_Rows; i++)
            {
                for (int j = 0; j < m_Collums; j++)
                {
                    if (m_Field[i, j].CellGem == null)
                    {
                        // Pool entries whose NeedToDestroy flag is no longer set are passed over.
                        Gem lvCurrent = _FreeGems[freeElementIndex];
                        while (!lvCurrent.NeedToDestroy)
                        {
                            lvCurrent = _FreeGems[++freeElementIndex];
                        }

                        // A queued gem is not placed in the same column as the previous queued gem
                        // placed in this pass; a random gem is used there instead.
                        if (m_NeedToCreate.Count > 0 && lastQueuedColumn != j)
                        {
                            lvCurrent.Asset(m_NeedToCreate.Pop());
                            lastQueuedColumn = j;
                        }
                        else
                        {
                            lvCurrent.Asset(m_GemFabric.GetRandom());
                        }

                        // Below a static opaque gem, the cell gets that gem's Filler instead of
                        // the gem chosen above.
                        for (int a = i; a >= 0; a--)
                        {
                            if (m_Field[a, j].CellGem != null && m_Field[a, j].CellGem.IsStatic && !m_Field[a, j].CellGem.IsTransparent)
                            {
                                lvCurrent.Asset(m_Field[a, j].CellGem.Filler);
                                break;
                            }
                        }
                        m_Field[i, j].CellGem = lvCurrent;
                        lvCurrent.Cell = m_Field[i, j];
                        lvCurrent.i = i;
                        lvCurrent.j = j;
                        freeElementIndex++;
                        // The gem is placed 12 units above its base, less one step per row, and
                        // then falls into place.
                        lvCurrent.transform.position = new Vector3(lvCurrent.Cell.CellBase.transform.position.x,
                                lvCurrent.Cell.CellBase.transform.position.y + 12f - i * m_StepSize);
                        lvCurrent.MoveTo(lvCurrent.Cell.CellBase.transform.position.x,
                            lvCurrent.Cell.CellBase.transform.position.y);
                        lvCurrent.Droping = true;
                    }
                }
            }
        }

        private void UnlockGems()
        {
            foreach (DestroyedGems q in m_DestroyList)
            {
                foreach (Gem gem in q.m_Gems)
                {
                    // A gem in a locked cell survives and unlocks the cell one step; any other gem
                    // unlocks the base beneath it.
                    if (gem.Cell.IsLocked())                                        //если камень в блокированной ячейке то - разблокируем
                    {
                        gem.NeedToDestroy = false;
                        gem.Cell.Unlock();
                    }
                    else
                    {
                        m_Field[gem.i, gem.j].CellBase.Unlock();                //разблокировать можно только если камень находсится в заблокированной ячейке 
                    }
                }
            }
        }

        private bool InLatancy()
        {
            // True while any queued gem has not yet finished its latency.
            foreach (DestroyedGems q in m_DestroyList)
            {
                foreach (Gem gem in q.m_Gems)
                {
                    if (!gem.AfterLatency())
                        return true;
                }
            }
            return false;
        }

        public virtual void CollectGems()
        {
            // Every queued group goes to the handler before removal; this is virtual so derived
            // battles can change what is collected.
            foreach (DestroyedGems q in m_DestroyList)
            {
                m_Handler.CollectGems(q);
            }
        }

        public bool DestroyListEmpty()
        {
            return m_DestroyList.Count == 0;
        }

        private void UpdateInMove()
        {
            // Stops at the first moving gem found.
            for (int i = 0; i < m_Rows; i++)
            {
                for (int j = 0; j < m_Collums; j++)
                {
                    if (m_Field[i, j].CellGem.IsMove)
                    {
                        m_InMove = true;
                        return;
                    }
                }
            }
            m_InMove = false;
        }

        public bool InMove()
        {
            return m_InMove;
        }

        /// <summary>
        /// Действия  бота
        /// </summary>
        protected void AiUpdate()
        {
	        if (m_PossibleMoves.Count != 0)
	        {
                // Starts from a random legal swap. A larger MachResult wins; on a tie, a current
                // pick whose gem is named "Scull" is always replaced, otherwise the higher m_Coeff
                // wins.
                PossibleMove best = m_PossibleMoves[Random.Range(0, m_PossibleMoves.Count)];
                foreach (PossibleMove pm in m_PossibleMoves)
                {
                    if (pm.m_Count > best.m_Count)
                    {
                        best = pm;
                    }
                    else if (pm.m_Count == best.m_Count && best.m_Gem.GemName == "Scull")
                    {
                        best = pm;
                    }
                    else if (pm.m_Count == best.m_Count && pm.m_Coeff > best.m_Coeff && best.m_Gem.GemName != "Scull")
                    {
                        best = pm;
                    }
                }
                // The turn passes only if the swap succeeded and no run in it is longer than
                // three.
                m_ChangePlayer = Change(best.m_Gem, best.m_ToI, best.m_ToJ) && best.m_Count.Max() < 4;             //то не меняем ход - таким образом даем ему бонус.
	        } 
	        else 
	        {
                // With no legal swap, a random gem is swapped with its neighbour at j + 1; the
                // column is drawn from 0 to m_Collums - 2 so that neighbour exists.
                Gem lastResort = m_Field[Random.Range(0, m_Rows), Random.Range(0, m_Collums - 1)].CellGem;
                Change(lastResort, lastResort.i, lastResort.j + 1);
	        }
        }

        public void Destroy(int _I, int _J)
        {
            // Queues one gem by position as its own group; it is removed on a later frame like any
            // match.
            DestroyedGems lvTmpGems = new DestroyedGems();
            Gem g = m_Field[_I, _J].CellGem;
            g.NeedToDestroy = true;
            lvTmpGems.Add(g);
            m_DestroyList.Add(lvTmpGems);
        }

        public int Rows()
        {
            return m_Rows;
        }

        public int Collums()
        {
            return m_Collums;
        }

        public Cell GetCell(int _I, int _J)
        {
            return m_Field[_I, _J];
        }

        public void GetRandom(Gem _Gem, int _Count, List<Cell> _Points)
        {
            // Makes at most twice _Count random draws, so it can return fewer cells than asked and
            // can return the same cell twice. Cells whose gem has the same name or is special are
            // skipped.
            for (int tryCount = 2 * _Count; _Count > 0 && tryCount > 0; tryCount--)
            {
                Cell c = m_Field[Random.Range(0, m_Rows), Random.Range(0, m_Collums)];
                if (c.CellGem.GemName != _Gem.GemName && !c.CellGem.IsSpecial)
                {
                    _Points.Add(c);
                    _Count--;
                }
            }
        }

        public void SetRandom(Gem _Gem, bool _PlayFX, List<Cell> _Points)
        {
            foreach (Cell c in _Points)
            {
                // A special gem fully unlocks the cover of its cell first.
                while (c.CellCover.IsLocked() && _Gem.IsSpecial)
                {
                    c.CellCover.Unlock();
                }
                // The effect plays on the current gem before it is reassigned.
                if (_PlayFX)
                {
                    c.CellGem.PlayFX();
                }
                c.CellGem.Asset(_Gem);
            }
        }

        public void SetRandom(Gem _Gem, int _Count)
        {
            // Same as the three-argument overload, without effects.
            this.SetRandom(_Gem, _Count, false);
        }

        public void SetRandom(Gem _Gem, int _Count, bool _PlayFX)
        {
            // Same bounded random draw as GetRandom, but each accepted cell is changed at once.
            for (int tryCount = 2 * _Count; _Count > 0 && tryCount > 0; tryCount--)
            {
                Cell c = m_Field[Random.Range(0, m_Rows), Random.Range(0, m_Collums)];
                if (c.CellGem.GemName != _Gem.GemName && !c.CellGem.IsSpecial)
                {
                    while (c.CellCover.IsLocked() && _Gem.IsSpecial)
                    {
                        c.CellCover.Unlock();
                    }
                    if (_PlayFX)
                    {
                        c.CellGem.PlayFX();
                    }
                    c.CellGem.Asset(_Gem);
                    _Count--;
                }
            }
        }

        public void GetRandomCovers(Cover _Cover, int _Count, List<Cell> _Points)
        {
            // Picks cells whose cover type differs and whose gem is not special, with at most
            // twice _Count draws.
            for (int tryCount = 2 * _Count; _Count > 0 && tryCount > 0; tryCount--)
            {
                Cell c = m_Field[Random.Range(0, m_Rows), Random.Range(0, m_Collums)];
                if (c.CellCover.Type != _Cover.Type && !c.CellGem.IsSpecial)
                {
                    _Points.Add(c);
                    _Count--;
                }
            }
        }

        public void SetRandomCover(Cover _Cover, bool _PlayFx, List<Cell> _Points)
        {
            foreach (Cell c in _Points)
            {
                // The cover is assigned before its effect plays, the reverse of the gem version.
                c.CellCover.Asset(_Cover);
                if (_PlayFx)
                {
                    c.CellCover.PlayFX();
                }
            }
        }

        public void SetRandomCover(Cover _Cover, int _Count, bool _PlayFx)
        {
            // Same bounded random draw as GetRandomCovers, but each accepted cover is changed at
            // once.
            for (int tryCount = 2 * _Count; _Count > 0 && tryCount > 0; tryCount--)
            {
                Cell c = m_Field[Random.Range(0, m_Rows), Random.Range(0, m_Collums)];
                if (c.CellCover.Type != _Cover.Type && !c.CellGem.IsSpecial)
                {
                    c.CellCover.Asset(_Cover);
                    if (_PlayFx)
                    {
                        c.CellCover.PlayFX();
                    }
                    _Count--;
                }
            }
        }

        public int LockedCoversCount()
        {
            // Counts cells whose cover is currently locked.
            int lvCount = 0;
            for (int i = 0; i < m_Rows; i++)
            {
                for (int j = 0; j < m_Collums; j++)
                {
                    if (m_Field[i, j].CellCover.IsLocked())
                        lvCount++;
                }
            }
            return lvCount;
        }

        public void PlayGemFall()
        {
            // Plays the fall sound at most once every 0.05 seconds, however many gems land in
            // between.
            if (!m_FallTimer.IsOut()) return;
            m_GemsFall.Play();
            m_FallTimer.Set(0.05f);
        }

        public int BadGemsCount()
        {
            // Counts gems flagged IsBad on the grid.
            int lvCount = 0;
            for (int i = 0; i < m_Rows; i++)
            {
                for (int j = 0; j < m_Collums; j++)
                {
                    if (m_Field[i, j].CellGem.IsBad)
                        lvCount++;
                }
            }
            return lvCount;
        }

        public int LockedBaseCount()
        {
            // Counts cells whose base is currently locked.
            int lvCount = 0;
            for (int i = 0; i < m_Rows; i++)
            {
                for (int j = 0; j < m_Collums; j++)
                {
                    if (m_Field[i, j].CellBase.IsLocked())
                    {
                        lvCount++;
                    }
                }
            }
            return lvCount;
        }

        public int GemCount(string _GemName)
        {
            // Counts gems by exact name.
            int lvCount = 0;
            for (int i = 0; i < m_Rows; i++)
            {
                for (int j = 0; j < m_Collums; j++)
                {
                    if (m_Field[i, j].CellGem.GemName == _GemName)
                        lvCount++;
                }
            }
            return lvCount;
        }

        public void ReBase(Base _LockedBase)
        {
            // Gives every cell the given base asset.
            for (int i = 0; i < m_Rows; i++)
            {
                for (int j = 0; j < m_Collums; j++)
                {
                    m_Field[i, j].CellBase.Asset(_LockedBase);
                }
            }
        }

        public void ClearNeeded()
        {
            // Drops all queued gems.
            m_NeedToCreate.Clear();
        }

        public void RemoveNeed(Gem _NeedSpecial)
        {
            // Enumerating a stack runs from top to bottom, so the first queued gem found by name
            // is the one removed. Pushing the rest into a new stack leaves them in reverse order.
            Stack<Gem> tmpStack = new Stack<Gem>();
            bool removed = false;
            foreach (Gem gem in m_NeedToCreate)
            {
                if (gem.GemName == _NeedSpecial.GemName && !removed)
                {
                    removed = true;
                }
                else
                {
                    tmpStack.Push(gem);
                }
            }
            m_NeedToCreate = tmpStack;
        }

        public void DropArrow()
        {
            // Restarts the hint timeout and hides the arrow.
            m_TimeOut.Set(m_FieldObj.m_ArrowTimeOut);
            HideArrow();
        }
    }
}
